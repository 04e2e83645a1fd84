/*
 * Holds one request's identity, type, employee and state as read from the request view; the
 * overtime queries filter it by RequestTypeId and EmployeeId and join it to their own rows by
 * RequestId.
 */
namespace Models.BasicData.Views
{
    /// <summary>A row of the branch RequestView: one request with its employee and state.</summary>
    public class RequestView
    {
        /// <summary>
        /// The grid list joins this to the overtime request's Id, not to that request's RequestId.
        /// </summary>
        public long RequestId { get; set; }
        public int RequestTypeId { get; set; }
        public int? EmployeeId { get; set; }
        public string EmployeeName { get; set; }
        public string EmployeeMobile { get; set; }
        public int? EmployeeSerialNumber { get; set; }
        public int? EmployeeType { get; set; }
        public string RequestNumber { get; set; }
        public string RequestStatusNameTrn { get; set; }
        public long? CreatorId { get; set; }
        public int? RequestActionStateId { get; set; }
    }
}
