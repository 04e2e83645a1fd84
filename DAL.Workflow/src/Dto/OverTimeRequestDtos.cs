/*
 * Data shapes for the overtime request screens. They cover the grid row, the paging criteria for
 * the list call, and the posted form with its nested request part. The posted period fields mirror
 * those of the OverTimeRequest entity.
 */
using System;
using DALTATO.ExtensionMethods.Paging;

namespace Models.Workflow.AdministrativeRequests.Dto
{
    /// <summary>
    /// Flat row for the overtime grid; the STR strings pair with EmployeeSerialNumber and
    /// EmployeeType and are empty unless a caller fills them.
    /// </summary>
    public class OverTimeRequestGridDto
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string IDLable { get; set; }
        public string GroupName { get; set; }
        public long? RequestID { get; set; }
        public string RequestNo { get; set; }
        public string RequestStatusLabel { get; set; }
        public string EmployeeMobile { get; set; }
        public string EmployeeLabel { get; set; }
        public int? EmployeeSerialNumber { get; set; }
        public string EmployeeSerialNumberSTR { get; set; }
        public int? EmployeeType { get; set; }
        public string EmployeeTypeSTR { get; set; }
        public int? NumberOfEmployeeTransferRequest { get; set; }
        public int? OverTimePeriodId { get; set; }
        public DateTime? OverTimePeriodDateTime { get; set; }
        public int? OutingsPeriodId { get; set; }
        public DateTime? OutingsPeriodDateTime { get; set; }
        public int? DayOffTimePeriodId { get; set; }
        public DateTime? DayOffTimePeriodDateTime { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>
    /// Adds nothing to PagingCriteria; it gives getList its own parameter type.
    /// </summary>
    public class OverTimeRequestGridCriteria : PagingCriteria
    {
    }

    /// <summary>The request part of a posted form: which request, whose, and its stamp.</summary>
    public class RequestPostData
    {
        public long? RequestID { get; set; }
        public int? EmployeeId { get; set; }
        /// <summary>
        /// Raw bytes, the same type as OverTimeRequest.RowVersion; null when no stamp is posted.
        /// </summary>
        public byte[] ConcurrencyStamp { get; set; }
    }

    /// <summary>
    /// The posted overtime form; identity and stamp live in the nested RequestPostData, which
    /// itself may be null.
    /// </summary>
    public class OverTimeRequestPostData
    {
        public RequestPostData RequestPostData { get; set; }
        public int? NumberOfEmployeeTransferRequest { get; set; }
        public int? OverTimePeriodId { get; set; }
        public DateTime? OverTimePeriodDateTime { get; set; }
        public int? OutingsPeriodId { get; set; }
        public DateTime? OutingsPeriodDateTime { get; set; }
        public int? DayOffTimePeriodId { get; set; }
        public DateTime? DayOffTimePeriodDateTime { get; set; }
        public string Comment { get; set; }
    }
}
