/*
 * Property bags for the overtime payroll sync. They hold the branch overtime request as written
 * day by day to payroll, and the finally approved request with its newest final signature. They
 * also hold the branch settings that steer the final sync and a payroll special vacation balance
 * row. Several OverTimeConfigParameters fields share their wording with keys in
 * ConfigParametersKeys.
 */
using System;

namespace DAL.Workflow.Models
{
    /// <summary>A branch WF_OverTimeRequest row, and one day of it in payroll OverTimeRequests.</summary>
    public class OverTimeRequestModel
    {
        /// <summary>
        /// Serial is an int and OverTimeRequestId a long; WebLinkSerial is an int here but a long
        /// in VacationRequestModel.
        /// </summary>
        public int Serial { get; set; }
        public long OverTimeRequestId { get; set; }
        public int WebLinkSerial { get; set; }
        public int EmployeeCode { get; set; }
        /// <summary>
        /// RequestDate is required while RequestDateTo is nullable.
        /// </summary>
        public DateTime RequestDate { get; set; }
        public DateTime? RequestDateTo { get; set; }
        public string RequestDateHijri { get; set; }
        public string RecordAddBy { get; set; }
        public DateTime? RecordAddDate { get; set; }
        public string RecordLastChangeBy { get; set; }
        public DateTime? RecordChangeDate { get; set; }
        /// <summary>
        /// Approvals are held as nullable bytes, not bools, so null stays distinct from every byte
        /// value.
        /// </summary>
        public byte? DepartmentApproval { get; set; }
        public byte? HRApproval { get; set; }
        public int? HRApprovalUserId { get; set; }
        public DateTime? HRApprovalDate { get; set; }
        public string HRApprovalComment { get; set; }
        public byte? Approved1 { get; set; }
        public byte? Approved2 { get; set; }
        public DateTime? Approved2Date { get; set; }
        public string Approved2Comment { get; set; }
        /// <summary>
        /// RequesStatus is spelled as it stands and recurs with that spelling in
        /// OvertimeRequestFinalModel and VacationRequestModel.
        /// </summary>
        public byte? RequesStatus { get; set; }
        public long? CancelRequestNumber { get; set; }
        public string AddDateHijri { get; set; }
        public string HRApprovalDateHijri { get; set; }
        public int? TrackCode { get; set; }
        public string RequestReason { get; set; }
        /// <summary>
        /// MinutesCount and MinutesCountAfterFactor are doubles, so fractional minutes survive.
        /// </summary>
        public double? MinutesCount { get; set; }
        public int? PYear { get; set; }
        public byte? Period { get; set; }
        public byte? MainType { get; set; }
        /// <summary>
        /// The time range appears twice, as TimeSpan values and as the strings TimeFrom and TimeTo;
        /// nothing here keeps the two matched.
        /// </summary>
        public TimeSpan? TimeSpanFrom { get; set; }
        public TimeSpan? TimeSpanTo { get; set; }
        public string TimeFrom { get; set; }
        public string TimeTo { get; set; }
        public int? OvertimeTypeCode { get; set; }
        public double? MinutesCountAfterFactor { get; set; }
        public double? Cost { get; set; }
        public bool? Closed { get; set; }
        /// <summary>
        /// MDT is non-nullable, so an unset row carries DateTime.MinValue.
        /// </summary>
        public DateTime MDT { get; set; }
    }

    /// <summary>A finally approved overtime request with its newest final signature.</summary>
    public class OvertimeRequestFinalModel
    {
        public long OverTimeRequestId { get; set; }
        /// <summary>
        /// EmployeeId here corresponds in role to EmployeeCode in OverTimeRequestModel.
        /// </summary>
        public int EmployeeId { get; set; }
        public string RecordAddBy { get; set; }
        public DateTime RecordAddDate { get; set; }
        public byte? DepartmentApproval { get; set; }
        public byte? HRApproval { get; set; }
        public int? HRApprovalUserId { get; set; }
        public DateTime? HRApprovalDate { get; set; }
        public string HRApprovalComment { get; set; }
        public byte? RequesStatus { get; set; }
        public long? CancelRequestNumber { get; set; }
        public string AddDateHijri { get; set; }
        public string HRApprovalDateHijri { get; set; }
        public int? TrackCode { get; set; }
        public string RequestReason { get; set; }
        public DateTime RequestDate { get; set; }
        public DateTime? RequestDateTo { get; set; }
        /// <summary>
        /// FinalMinutes, FinalMinutesAfterFactor and FinalCost are the final-stage counterparts of
        /// MinutesCount, MinutesCountAfterFactor and Cost.
        /// </summary>
        public double? FinalMinutes { get; set; }
        public string RecordLastChangeBy { get; set; }
        public DateTime? RecordChangeDate { get; set; }
        public bool? Closed { get; set; }
        public string RequestDateHijri { get; set; }
        public int? PYear { get; set; }
        public byte? Period { get; set; }
        public byte? MainType { get; set; }
        /// <summary>
        /// Here TimeFrom and TimeTo are TimeSpan values, while in OverTimeRequestModel the same
        /// names are strings.
        /// </summary>
        public TimeSpan? TimeFrom { get; set; }
        public TimeSpan? TimeTo { get; set; }
        public int? OvertimeTypeCode { get; set; }
        public double? FinalMinutesAfterFactor { get; set; }
        public double? FinalCost { get; set; }
        /// <summary>
        /// ActualMinutes and its evening and morning parts are separate nullable doubles; no
        /// relation between them is enforced here.
        /// </summary>
        public double? ActualMinutes { get; set; }
        public double? ActualMinutesEvening { get; set; }
        public double? ActualMinutesMorning { get; set; }
        public int? CostCenter { get; set; }
        public int? OvertimeEffectCode { get; set; }
        /// <summary>
        /// VacationDate, VacationCode and SecondVacationDate are all nullable.
        /// </summary>
        public DateTime? VacationDate { get; set; }
        public int? VacationCode { get; set; }
        public DateTime? SecondVacationDate { get; set; }
    }

    /// <summary>The branch configuration that the final overtime sync follows.</summary>
    public class OverTimeConfigParameters
    {
        /// <summary>
        /// Plain bools and numbers, so a parameter never loaded reads false or 0.
        /// </summary>
        public bool IsHaveFinalApproval { get; set; }
        public bool OvertimeIsRelatedToVacation { get; set; }
        /// <summary>
        /// A double, so fractional shift lengths such as 7.5 hours fit.
        /// </summary>
        public double OverTimeNumberShiftHour { get; set; }
        public int OvertimeRelatedToVacationCode { get; set; }
        public bool PlacementOvertimeFinalHoursToShifthour { get; set; }
        public int OverTimeCalculateNumber { get; set; }
        public bool IsWebTransaction { get; set; }
    }

    /// <summary>A payroll VacationSpecialBalance row.</summary>
    public class VacationSpecialBalance
    {
        /// <summary>
        /// Serial, EmployeeCode and the collect and effect codes are non-nullable ints, so unset
        /// values read 0.
        /// </summary>
        public int Serial { get; set; }
        public int EmployeeCode { get; set; }
        public int? PYear { get; set; }
        public byte? Period { get; set; }
        public double Balance { get; set; }
        public int VacationCollectCode { get; set; }
        public int VacationEffectCode { get; set; }
        public DateTime SpecialDate { get; set; }
        public string Reason { get; set; }
        public string AddBy { get; set; }
        public DateTime MDT { get; set; }
        /// <summary>
        /// WebRequestType and WebRequestId are an int and a long, the same types as requestType and
        /// requestId of ISyncWithPayRollRepo.SyncRequestWithPayRoll.
        /// </summary>
        public int WebRequestType { get; set; }
        public long WebRequestId { get; set; }
    }
}
