/*
 * Integration tests for SyncRequestWithPayRoll on requests stored as a WF_MasterRequests header
 * plus a type-specific detail table. Each test seeds branch and payroll rows, syncs one request
 * type (optionally one MasterRequestCode), and checks the rows written or updated in payroll and
 * the header's IsSynced flag. Several tests add a second request with the same employee and dates
 * to show that only the first one is applied.
 */
using System;
using System.Linq;
using SharedKernel.Global.Helper;
using Xunit;

namespace Workflow.Tests
{
    /// <summary>SyncRequestWithPayRoll for the WF_MasterRequests types: 60, 25, 59, 65, 49 and 66.</summary>
    public class SyncMasterRequestsTests : IDisposable
    {
        private static readonly DateTime April1 = new DateTime(2026, 4, 1);
        private readonly Databases _db = new Databases();

        public void Dispose() => _db.Dispose();

        /// <summary>
        /// Every header is approved, for employee 7, dated April 1, with Notes "back"; the
        /// back-to-work test expects that text as its comment.
        /// </summary>
        private void AddMaster(int code, int type, string table, object details)
        {
            _db.AddBranch("WF_MasterRequests", new { MasterRequestCode = code, RequestTypeCode = type, EmployeeCode = 7, DepartmentApproval = 1, MainType = 0, RequestDate = April1, CreationDate = April1, Notes = "back" });
            _db.AddBranch(table, details);
        }

        private long IsSynced(int code) => _db.IsSynced("WF_MasterRequests", "MasterRequestCode", code);

        #region Contract renewal
        private void AddRenewal()
        {
            // The current contract is 1, dated 2024-01-01, which the renewal must keep as the old
            // contract.
            _db.AddPayroll("Employees", new { EmployeeCode = 7, ContractCode = 1, ContractDate = new DateTime(2024, 1, 1), ContractExpireDate = new DateTime(2025, 12, 31) });
            AddMaster(60, 60, "WF_RenewContractRequests", new { MasterRequestCode = 60, ContractCode = 2, ContractFromDate = new DateTime(2026, 1, 1), ContractToDate = new DateTime(2027, 12, 31), IsDocumented = 0 });
        }

        [Fact]
        public void Sync_RenewContract_KeepsOldContractAndMovesEmployee()
        {
            AddRenewal();

            _db.Sync(60);

            var renewal = _db.PayrollRows("select * from ContractsRenewal").Single();
            // Serial 1 records old contract 1 with its date and new contract 2 from 2026-01-01.
            // IsDocumented 0 is copied as DocumentationDone.
            Assert.Equal((1L, 1L, "2024-01-01 00:00:00", 2L, "2026-01-01 00:00:00", 0L), (renewal.Serial, renewal.ContractCodeOld, renewal.ContractDateOld, renewal.ContractCodeNew, renewal.ContractDateNew, renewal.DocumentationDone));
            Assert.NotNull(renewal.MDT);
            var employee = _db.PayrollRows("select * from Employees").Single();
            // The employee moves to contract 2, ending 2027-12-31, with the Hijri form of the new
            // start date.
            Assert.Equal((2L, "2027-12-31 00:00:00", DateUtilities.ConvertDateToHijri(new DateTime(2026, 1, 1), 0)), (employee.ContractCode, employee.ContractExpireDate, employee.ContractDateHijri));
            Assert.Equal(1, IsSynced(60));
        }

        [Fact]
        public void Sync_RenewContract_NeedingDocumentation_LeavesUndocumentedAlone()
        {
            // With this setting, an undocumented renewal (IsDocumented 0) is skipped and stays
            // unsynced.
            _db.AddBranch("ConfigParameter", new { ConfigKey = "WF_TransferContractAfterDocumented", ConfigValue = "true" });
            AddRenewal();

            _db.Sync(60);

            Assert.Empty(_db.PayrollRows("select * from ContractsRenewal"));
            Assert.Equal(0, IsSynced(60));
        }
        #endregion

        #region Transfer and assignment
        [Fact]
        public void Sync_Transfer_AddsPromotionAndMovesEmployeeOncePerDate()
        {
            _db.AddPayroll("Employees", new { EmployeeCode = 7, SectionCode = 10, PositionCode = 100 });
            AddMaster(25, 25, "WF_TransferRequest", new { MasterRequestCode = 25, OldSectionCode = 10, NewSectionCode = 11, OldPositionCode = 100, NewPositionCode = 101, NewLevelCode = 5, TransferType = 2 });
            // A second transfer for the same employee on the same April 1, synced after the first
            // one, is not applied.
            AddMaster(26, 25, "WF_TransferRequest", new { MasterRequestCode = 26, NewSectionCode = 12 });

            _db.Sync(25, 0, 25);
            _db.Sync(25, 0, 26);

            var promotion = _db.PayrollRows("select * from Promotions").Single();
            // TransferType 2 becomes PromotionReasonCode 2, and the promotion date is the request
            // date.
            Assert.Equal((10L, 11L, 100L, 101L, 2L, "2026-04-01 00:00:00"), (promotion.OldSection, promotion.NewSection, promotion.OldPosition, promotion.NewPosition, promotion.PromotionReasonCode, promotion.PromotionDate));
            var employee = _db.PayrollRows("select * from Employees").Single();
            Assert.Equal((11L, 101L, 5L), (employee.SectionCode, employee.PositionCode, employee.LevelCode));
            Assert.Equal((1L, 0L), (IsSynced(25), IsSynced(26)));
        }

        [Fact]
        public void Sync_Assignment_AddsSubContractOncePerDates()
        {
            foreach (var code in new[] { 59, 60 })
                AddMaster(code, 59, "WF_AssignmentRequests", new { MasterRequestCode = code, Notes = $"site {code}", ContractStartDate = April1, ContractEndDate = April1.AddMonths(3), SubContractCode = 3, Amount = 500 });
            // Both headers get a created time of 09:15, which must reach RecordAddDate unchanged.
            Databases.Execute(_db.Branch, "update WF_MasterRequests set CreationDate = @created", new { created = new DateTime(2026, 4, 2, 9, 15, 0) });

            var before = DateTime.Now;
            _db.Sync(59);

            var row = _db.PayrollRows("select * from EmployeesSubContracts").Single();
            Assert.Equal(("site 59", 3L, 500.0, "WEB Request", "2026-04-02 09:15:00"), (row.AssignmentTitle, row.SubContractCode, row.Amount, row.RecordAddBy, row.RecordAddDate));
            // MDT is stamped with the time of the sync, not the creation time.
            Assert.InRange(DateTime.Parse((string)row.MDT), before, DateTime.Now);
            // Request 60 has the same start and end dates as 59, so only 59 is copied.
            Assert.Equal((1L, 0L), (IsSynced(59), IsSynced(60)));
        }
        #endregion

        #region Social care and back to work
        [Fact]
        public void Sync_SocialCare_AddsLoanOfTheEmployeesShare()
        {
            _db.AddBranch("Employees", new { EmployeeCode = 7, LevelCode = 2 });
            _db.AddBranch("WF_SocialCareTypes", new { SocialCareTypeCode = 1, BandCode = 50, CalculateNumber = 1 });
            AddMaster(65, 65, "WF_SocialCareRequest", new { MasterRequestCode = 65, SocialCareTypeCode = 1, LoanInstallments = 6, Cost = 1234.5678, EmployeePercentage = 50 });

            _db.Sync(65);

            var loan = _db.PayrollRows("select * from LoansRequests").Single();
            // The employee pays 50% of 1234.5678 = 617.2839, stored as 617.284. Band 50 comes from
            // social care type 1, and WebLinkSerial is the master code.
            Assert.Equal((617.284, 2L, 50L, 6L, 65L), (loan.LoanAmount, loan.InstallmentTypeCode, loan.BandCode, loan.NumberOfInstallments, loan.WebLinkSerial));
            Assert.Equal(1, IsSynced(65));
        }

        [Fact]
        public void Sync_BackToWork_ReturnsEmployeeToWork()
        {
            _db.AddPayroll("Employees", new { EmployeeCode = 7, HRStatusCode = 2, ResignationCode = 3 });
            _db.AddPayroll("EmployeesExtend", new { EmployeeExtendCode = 7, TempResignationDateUse = 1 });
            // The employee is at HR status 2 with resignation code 3 until the sync.
            AddMaster(49, 49, "WF_BackToWorkRequest", new { MasterRequestCode = 49, BackToWorkDate = April1 });

            _db.Sync(49);

            var employee = _db.PayrollRows("select * from Employees").Single();
            Assert.Equal((1L, 0L), (employee.HRStatusCode, employee.ResignationCode));
            Assert.Equal("2026-04-01 00:00:00", _db.PayrollRows("select * from EmployeesExtend").Single().LastStartDate);
            var change = _db.PayrollRows("select * from ChangeHRStatus").Single();
            // The status change from 2 to 1 is logged against request 49, using the header notes
            // as the comment.
            Assert.Equal((2L, 1L, 49L, "back"), (change.OldStatus, change.NewStatus, change.ResignationRequestNumber, change.MyComment));
            Assert.Equal(1, IsSynced(49));
        }
        #endregion

        #region Budget
        [Fact]
        public void Sync_Budget_SavesWithHistoryAndCancelRestores()
        {
            // Position 2 already has budget 5 and an older history entry of 3.
            _db.AddPayroll("BudgetAll", new { PYear = 2026, Period = 1, SectionCode = 10, PositionCode = 2, Budget = 5 });
            _db.AddPayroll("BudgetHistory", new { PYear = 2026, Period = 1, SectionCode = 10, PositionCode = 2, Budget = 3, MDT = new DateTime(2025, 12, 1) });
            _db.AddBranch("WF_ManpowerBudgetRequest", new { MasterRequestCode = 70, PYear = 2026, Period = 1, SectionCode = 10 });
            _db.AddBranch("WF_ManpowerBudgetRequestDetails", new { MasterRequestCode = 70, PositionCode = 1, Budget = 4 });
            _db.AddBranch("WF_ManpowerBudgetRequestDetails", new { MasterRequestCode = 70, PositionCode = 2, Budget = 6 });
            // Request 71 is a cancel (main type 1) of budget request 70.
            _db.AddBranch("WF_MasterRequests", new { MasterRequestCode = 71, RequestTypeCode = 66, MainType = 1, CancelRequestNumber = 70 });

            _db.Sync(66, 0, 70);
            var saved = _db.PayrollRows("select PositionCode, Budget from BudgetAll order by PositionCode").Select(x => ((long)x.PositionCode, (long)x.Budget));
            var history = _db.PayrollRows("select PositionCode, Budget from BudgetHistory").Select(x => ((long)x.PositionCode, (long)x.Budget));
            Assert.Equal(new[] { (1L, 4L), (2L, 6L) }, saved);
            // Saving replaces position 2's budget 5 with 6 and moves the 5 into history next to
            // the 3. Position 1 is new at 4.
            Assert.Equal(new[] { (2L, 3L), (2L, 5L) }, history);

            // The cancel drops position 1 and puts position 2 back to 5.
            _db.Sync(66, 1, 71);
            var restored = _db.PayrollRows("select PositionCode, Budget from BudgetAll").Select(x => ((long)x.PositionCode, (long)x.Budget));
            Assert.Equal(new[] { (2L, 5L) }, restored);
        }
        #endregion
    }
}
