/*
 * Shapes for moving vacations to payroll: the branch vacation request row, its signatures, and a
 * payroll Transactions or WebTransactions row. InsertVacationRequest and
 * InsertVacationsRequestsSignature of ISyncWithPayRollRepo take the first two shapes.
 */
using System;

namespace DAL.Workflow.Models
{
    /// <summary>A branch WF_VacationRequest row, written to payroll VacationRequest.</summary>
    public class VacationRequestModel
    {
        /// <summary>
        /// Serial is a double here, unlike the int serials of the other models, and WebLinkSerial
        /// is a long.
        /// </summary>
        public double Serial { get; set; }
        public long WebLinkSerial { get; set; }
        public int? VacationCode { get; set; }
        public int? EmployeeCode { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        /// <summary>
        /// A nullable double, so fractional day counts fit.
        /// </summary>
        public double? DaysCount { get; set; }
        public string Comment { get; set; }
        public string AddBy { get; set; }
        public DateTime? AddDate { get; set; }
        /// <summary>
        /// The signer's user name as text, beside the two approval levels below.
        /// </summary>
        public string ToUserNameSigner { get; set; }
        /// <summary>
        /// Each approval level has a byte flag, the approver's full name, a date, a comment and a
        /// Hijri date string.
        /// </summary>
        public byte? Approved1 { get; set; }
        public string Approved1UserFullName { get; set; }
        public DateTime? Approved1Date { get; set; }
        public string Approved1Comment { get; set; }
        public byte? Approved2 { get; set; }
        public string Approved2UserFullName { get; set; }
        public int? HRApprovalUserId { get; set; }
        public DateTime? Approved2Date { get; set; }
        public string Approved2Comment { get; set; }
        public byte? MainType { get; set; }
        public int? BusTicketFrom { get; set; }
        public int? BusTicketTo { get; set; }
        public byte? Status { get; set; }
        public int? BusDirectionCode { get; set; }
        /// <summary>
        /// CalcelLink is spelled as it stands and is a nullable double, while CancelRequestNumber
        /// is a nullable long.
        /// </summary>
        public double? CalcelLink { get; set; }
        public long? CancelRequestNumber { get; set; }
        public int? LeaveTransactionSerial { get; set; }
        /// <summary>
        /// Balances before and after the vacation, as nullable doubles.
        /// </summary>
        public double? CurrentBalance { get; set; }
        public double? NewBalance { get; set; }
        public string FromDateHijri { get; set; }
        public string ToDateHijri { get; set; }
        public string AddDateHijri { get; set; }
        public string Approved1DateHijri { get; set; }
        public string Approved2DateHijri { get; set; }
        public int? ReplacementEmployeeCode { get; set; }
        public byte? RequesStatus { get; set; }
        public int? TrackCode { get; set; }
        public int? StepNumber { get; set; }
        public bool? SalaryAdvanceRequired { get; set; }
        public bool? AirTicketRequired { get; set; }
        public bool? Canceled { get; set; }
        /// <summary>
        /// A nullable long, matching the long unitNumber argument of
        /// SyncVacationRequestWithPayRoll.
        /// </summary>
        public long? UnitNumber { get; set; }
        public bool? ShowVacationTime { get; set; }
        public int? MissionPlaceCode { get; set; }
        public int? PYear { get; set; }
        public byte? Period { get; set; }
        public DateTime? MDT { get; set; }
    }

    /// <summary>A vacation signature, read from the branch and written to payroll.</summary>
    public class VacationsRequestsSignatureModel
    {
        /// <summary>
        /// LinkSerial and SignerNumber are non-nullable ints, while Turn is nullable.
        /// </summary>
        public int LinkSerial { get; set; }
        public int SignerNumber { get; set; }
        public string UserName { get; set; }
        public string UserFullName { get; set; }
        /// <summary>
        /// UserArabic_Name is spelled as it stands, beside UserName and UserFullName.
        /// </summary>
        public string UserArabic_Name { get; set; }
        public bool? Approved { get; set; }
        public DateTime? SignDate { get; set; }
        /// <summary>
        /// The time is kept as a string apart from the nullable SignDate.
        /// </summary>
        public string SignTime { get; set; }
        public string SignComment { get; set; }
        public int? Turn { get; set; }
        public string SignDatehijri { get; set; }
        public DateTime? MDT { get; set; }
    }

    /// <summary>A payroll Transactions or WebTransactions row.</summary>
    public class TransactionsModel
    {
        /// <summary>
        /// Serial, EmployeeCode, BandCode, PayWay and LinkSerial are non-nullable ints, and Amount
        /// a non-nullable double, so unset values read 0.
        /// </summary>
        public int Serial { get; set; }
        public int EmployeeCode { get; set; }
        public int? PYear { get; set; }
        public byte? Period { get; set; }
        public double Amount { get; set; }
        public int BandCode { get; set; }
        public int PayWay { get; set; }
        public int LinkSerial { get; set; }
        public DateTime TransactionDate { get; set; }
        public string Comment { get; set; }
        public string AddBy { get; set; }
        /// <summary>
        /// CalculateType and CalculateNumber are non-nullable ints, while CalculateNumber is
        /// nullable in the social care and loan models.
        /// </summary>
        public int CalculateType { get; set; }
        public DateTime MDT { get; set; }
        /// <summary>
        /// WebLinkSerial is a nullable double here, unlike the int and long link serials of the
        /// other models.
        /// </summary>
        public double? WebLinkSerial { get; set; }
        public int? SpecialCostCenter { get; set; }
        public int CalculateNumber { get; set; }
    }
}
