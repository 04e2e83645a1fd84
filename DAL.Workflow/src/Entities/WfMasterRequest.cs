namespace DAL.Workflow.Entities
{
    /// <summary>A branch WF_MasterRequests row.</summary>
    public class WfMasterRequest
    {
        public long? CancelRequestNumber { get; set; }
    }
}
