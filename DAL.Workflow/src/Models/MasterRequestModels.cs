/*
 * Plain property bags for several payroll requests and the payroll rows they touch: contract
 * renewal with its old and new contract row, transfer with paired old and new organisation codes,
 * assignment, social care with loan fields, a LoansRequests row, and back to work. No class has
 * behaviour. Value-type properties are nullable where a column may hold no value. Non-nullable
 * ones read as 0, false or DateTime.MinValue when never set.
 */
using System;

namespace DAL.Workflow.Models
{
    /// <summary>A contract renewal request (type 60).</summary>
    public class RenewContractRequestModel
    {
        /// <summary>
        /// MasterRequestCode and EmployeeCode are non-nullable ints in each request model here, so
        /// an unset code reads 0 rather than null.
        /// </summary>
        public int MasterRequestCode { get; set; }
        public int EmployeeCode { get; set; }
        public int? ContractCode { get; set; }
        public DateTime? ContractFromDate { get; set; }
        public DateTime? ContractToDate { get; set; }
        /// <summary>
        /// The Hijri dates are plain strings beside the DateTime dates; nothing in this class keeps
        /// the two forms in step.
        /// </summary>
        public string ContractFromDateHijri { get; set; }
        public string ContractToDateHijri { get; set; }
        /// <summary>
        /// Non-nullable here, while ContractDataModel and AssignmentRequestModel declare MDT as
        /// DateTime?.
        /// </summary>
        public DateTime MDT { get; set; }
    }

    /// <summary>An employee's payroll contract, old and new, as a ContractsRenewal row.</summary>
    public class ContractDataModel
    {
        public int Serial { get; set; }
        public int EmployeeCode { get; set; }
        public int? ContractCode { get; set; }
        /// <summary>
        /// Old fields hold the contract before renewal as From and To dates; the New fields use
        /// Date and ExpireDate for the same span.
        /// </summary>
        public DateTime? ContractFromDateOld { get; set; }
        public DateTime? ContractToDateOld { get; set; }
        public int? ContractCodeNew { get; set; }
        public DateTime? ContractDateNew { get; set; }
        public DateTime? ContractExpireDateNew { get; set; }
        public DateTime? MDT { get; set; }
        /// <summary>
        /// A plain bool, so it is false until set.
        /// </summary>
        public bool DocumentationDone { get; set; }
    }

    /// <summary>A transfer request (type 25).</summary>
    public class TransferRequestModel
    {
        public int MasterRequestCode { get; set; }
        public int EmployeeCode { get; set; }
        public DateTime? RequestDate { get; set; }
        public string RequestDateHijri { get; set; }
        /// <summary>
        /// New and Old codes pair field by field for position, section, division, department,
        /// level, general type and location; NewCostCenter pairs with the unprefixed CostCenter
        /// below.
        /// </summary>
        public int? NewPositionCode { get; set; }
        public int? NewSectionCode { get; set; }
        public int? NewDivisionCode { get; set; }
        public int? NewDepartmentCode { get; set; }
        public int? NewCostCenter { get; set; }
        public int? NewLevelCode { get; set; }
        public int? NewGeneralTypeCode { get; set; }
        public int? NewLocationCode { get; set; }
        public int? OldPositionCode { get; set; }
        public int? OldSectionCode { get; set; }
        public int? OldDivisionCode { get; set; }
        public int? OldDepartmentCode { get; set; }
        public int? OldLevelCode { get; set; }
        public int? OldGeneralTypeCode { get; set; }
        public int? OldLocationCode { get; set; }
        public int? CostCenter { get; set; }
        /// <summary>
        /// A bare nullable int; no enum for its values is declared in these models.
        /// </summary>
        public int? TransferType { get; set; }
    }

    /// <summary>An assignment request (type 59).</summary>
    public class AssignmentRequestModel
    {
        public int MasterRequestCode { get; set; }
        public int EmployeeCode { get; set; }
        public string Notes { get; set; }
        public DateTime? ContractStartDate { get; set; }
        public DateTime? ContractEndDate { get; set; }
        public int? SubContractCode { get; set; }
        public int? CurrencyCode { get; set; }
        public int? SalaryPayWayCode { get; set; }
        public int? BandCode { get; set; }
        /// <summary>
        /// Amount is a double, so amounts carry binary floating point rounding.
        /// </summary>
        public double? Amount { get; set; }
        public int? SectionCode { get; set; }
        public int? CostCenter { get; set; }
        public int? ProjectCode { get; set; }
        public int? PositionCode { get; set; }
        public DateTime? CreationDate { get; set; }
        public DateTime? MDT { get; set; }
    }

    /// <summary>A social care request (type 65).</summary>
    public class SocialCareRequestModel
    {
        public int MasterRequestCode { get; set; }
        public int EmployeeCode { get; set; }
        /// <summary>
        /// Shares NumberOfInstallments, LoanAmount, TrackCode, RequestReason, CalculateNumber and
        /// SocialCareTypeCode with LoanRequestModel by name; the band is LoanBandCode here but
        /// BandCode there.
        /// </summary>
        public int? NumberOfInstallments { get; set; }
        public double? LoanAmount { get; set; }
        public DateTime? RequestDate { get; set; }
        public string RequestDateHijri { get; set; }
        public DateTime? CreationDate { get; set; }
        public int? TrackCode { get; set; }
        public string RequestReason { get; set; }
        public int? LoanBandCode { get; set; }
        public int? CalculateNumber { get; set; }
        public int? SocialCareTypeCode { get; set; }
        /// <summary>
        /// Nullable here but a plain int in LoanRequestModel, so a null level has no slot in a loan
        /// row and would read as 0 there.
        /// </summary>
        public int? LevelCode { get; set; }
    }

    /// <summary>A payroll LoansRequests row.</summary>
    public class LoanRequestModel
    {
        /// <summary>
        /// Serial is the row's own non-nullable number; WebLinkSerial further down is the nullable
        /// link.
        /// </summary>
        public int Serial { get; set; }
        public int EmployeeCode { get; set; }
        public DateTime? RequestDate { get; set; }
        public string RequestDateHijri { get; set; }
        public string RequestReason { get; set; }
        public double? LoanAmount { get; set; }
        public int? NumberOfInstallments { get; set; }
        /// <summary>
        /// Non-nullable, unlike the nullable StepNumber and TrackCode beside it.
        /// </summary>
        public int RequestStatusCode { get; set; }
        public int? StepNumber { get; set; }
        public int? TrackCode { get; set; }
        /// <summary>
        /// Who added and last changed the row is kept as text, each with its own nullable date.
        /// </summary>
        public string RecordAddBy { get; set; }
        public DateTime? RecordAddDate { get; set; }
        public string RecordLastChangeBy { get; set; }
        public DateTime? RecordChangeDate { get; set; }
        public int? WebLinkSerial { get; set; }
        public int? BandCode { get; set; }
        public int? CalculateNumber { get; set; }
        public int? SocialCareTypeCode { get; set; }
        public int LevelCode { get; set; }
    }

    /// <summary>A back to work request (type 49).</summary>
    public class BackToWorkRequestModel
    {
        public int MasterRequestCode { get; set; }
        public int EmployeeCode { get; set; }
        public DateTime? BackToWorkDate { get; set; }
        /// <summary>
        /// Hijri text beside the nullable BackToWorkDate.
        /// </summary>
        public string BackToWorkDateHijri { get; set; }
        public string Notes { get; set; }
        public DateTime? CreationDate { get; set; }
    }
}
