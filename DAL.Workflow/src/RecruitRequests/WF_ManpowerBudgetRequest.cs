namespace DAL.Workflow.Entities.RecruitRequests
{
    /// <summary>A manpower budget request header (type 66).</summary>
    public class WF_ManpowerBudgetRequest
    {
        public int PYear { get; set; }
        public int Period { get; set; }
        public int SectionCode { get; set; }
    }

    /// <summary>One position's budget in a manpower budget request.</summary>
    public class WF_ManpowerBudgetRequestDetails
    {
        public int PositionCode { get; set; }
        public int Budget { get; set; }
    }
}
