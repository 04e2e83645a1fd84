/*
 * Two row shapes for permission requests: the branch WF_PermissionRequest row as the sync reads
 * it, and the payroll TimePermissions row. Many fields share names, but types differ between them.
 * Times are TimeSpan on the branch and strings in payroll, and user references are int ids on the
 * branch. Approvals are split into HR and department fields on one side and two approval levels on
 * the other.
 */
using System;

namespace DAL.Workflow.Models
{
    /// <summary>A branch WF_PermissionRequest row as the payroll sync reads it.</summary>
    public class PermissionRequestModel
    {
        /// <summary>
        /// PermissionRequestId is a long, while TimePermissionsModel keeps an int MySerial and an
        /// int WebLinkSerial.
        /// </summary>
        public long PermissionRequestId { get; set; }
        public int EmployeeId { get; set; }
        /// <summary>
        /// AddBy and LastChangeBy are nullable int ids.
        /// </summary>
        public int? AddBy { get; set; }
        public DateTime? AddDate { get; set; }
        public byte? DepartmentApproval { get; set; }
        public byte? HRApproval { get; set; }
        public int? HRApprovalUserId { get; set; }
        public DateTime? HRApprovalDate { get; set; }
        public string HRApprovalComment { get; set; }
        /// <summary>
        /// A non-nullable byte, as in TimePermissionsModel and the mainType arguments of
        /// ISyncWithPayRollRepo.
        /// </summary>
        public byte MainType { get; set; }
        public byte? Status { get; set; }
        public long? CancelRequestNumber { get; set; }
        public string AddDateHijri { get; set; }
        public string HRApprovalDateHijri { get; set; }
        public int? TrackCode { get; set; }
        public string Reason { get; set; }
        public DateTime? PermissionsDate { get; set; }
        /// <summary>
        /// TimeFrom and TimeTo are non-nullable, so a missing value reads as TimeSpan.Zero.
        /// </summary>
        public TimeSpan TimeFrom { get; set; }
        public TimeSpan TimeTo { get; set; }
        /// <summary>
        /// TotalMinutes and TotalMinutesActual are nullable ints, whole minutes only.
        /// </summary>
        public int? TotalMinutes { get; set; }
        public int? TotalMinutesActual { get; set; }
        public int? LastChangeBy { get; set; }
        public DateTime? ChangeDate { get; set; }
        public byte? ComeLateOrOutEarly { get; set; }
        public int? TimePermissionCode { get; set; }
        public bool? Closed { get; set; }
        public DateTime? EquivalentDate { get; set; }
        /// <summary>
        /// Balances before and after the permission, as nullable doubles.
        /// </summary>
        public double? CurrentBalance { get; set; }
        public double? NewBalance { get; set; }
        public string PermissionsDateHijri { get; set; }
        public int? PYear { get; set; }
        public byte? Period { get; set; }
        /// <summary>
        /// An int here but a byte as InsteadOfTimeSignCode in TimePermissionsModel, where only 0 to
        /// 255 fit.
        /// </summary>
        public int? InsteadTimeSignCode { get; set; }
        /// <summary>
        /// PartShiftNo here pairs by role with PartCode in TimePermissionsModel.
        /// </summary>
        public int? PartShiftNo { get; set; }
    }

    /// <summary>A payroll TimePermissions row.</summary>
    public class TimePermissionsModel
    {
        /// <summary>
        /// MySerial is the payroll row's own number and WebLinkSerial the link.
        /// </summary>
        public int MySerial { get; set; }
        public int EmployeeCode { get; set; }
        public string Reason { get; set; }
        public DateTime? PermissionsDate { get; set; }
        /// <summary>
        /// TimeFrom and TimeTo are strings here, unlike the TimeSpan fields of
        /// PermissionRequestModel.
        /// </summary>
        public string TimeFrom { get; set; }
        public string TimeTo { get; set; }
        public int? TotalMinutes { get; set; }
        public int? TotalMinutesActual { get; set; }
        public DateTime? AddDate { get; set; }
        public DateTime? ChangeDate { get; set; }
        public byte MainType { get; set; }
        public byte? ComeLateOrOutEarly { get; set; }
        public int? TimePermissionCode { get; set; }
        public bool? Closed { get; set; }
        public DateTime? EquivalentDate { get; set; }
        /// <summary>
        /// Two approval levels, each with an optional date and comment.
        /// </summary>
        public byte? Approved1 { get; set; }
        public DateTime? Approved1Date { get; set; }
        public string Approved1Comment { get; set; }
        public byte? Approved2 { get; set; }
        public DateTime? Approved2Date { get; set; }
        public string Approved2Comment { get; set; }
        /// <summary>
        /// A nullable int here, while the branch model keeps Status as a nullable byte.
        /// </summary>
        public int? Status { get; set; }
        public double? CurrentBalance { get; set; }
        public double? NewBalance { get; set; }
        public string PermissionsDateHijri { get; set; }
        public int? PYear { get; set; }
        public byte? Period { get; set; }
        public byte? InsteadOfTimeSignCode { get; set; }
        public int? PartCode { get; set; }
        /// <summary>
        /// MDT and WebLinkSerial are non-nullable, so they read DateTime.MinValue and 0 until set.
        /// </summary>
        public DateTime MDT { get; set; }
        public int WebLinkSerial { get; set; }
    }
}
