/*
 * Integration tests for SyncRequestWithPayRoll on attendance requests. Each test seeds rows into a
 * branch database and a payroll database through Databases, calls Sync with a request type (and
 * optionally a main type and one request id), then reads back payroll rows and the branch IsSynced
 * flag. Cancel requests are synced with main type 1. The tests also check that a failing request
 * leaves none of its rows behind and is reported as an AggregateException only after the other
 * requests are done.
 */
using System;
using System.Linq;
using SharedKernel.Global.Helper;
using Xunit;

namespace Workflow.Tests
{
    /// <summary>SyncRequestWithPayRoll for permissions (2), vacations (11) and overtime (3, 20).</summary>
    public class SyncAttendanceRequestsTests : IDisposable
    {
        private static readonly DateTime March1 = new DateTime(2026, 3, 1);
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with its own empty
        /// databases, which Dispose releases.
        /// </summary>
        private readonly Databases _db = new Databases();

        public void Dispose() => _db.Dispose();

        #region Dispatch and permissions
        [Fact]
        public void Sync_UnknownTypeDoesNothing_FailingHandlerThrows()
        {
            // A budget detail without its header makes the handler throw.
            _db.AddBranch("WF_ManpowerBudgetRequestDetails", new { MasterRequestCode = 80, PositionCode = 1, Budget = 1 });

            // An unknown type returns without throwing.
            _db.Sync(99);
            // Master request 80 has a budget detail but no header row, so the budget handler
            // throws and BudgetAll stays empty.
            Assert.Throws<NullReferenceException>(() => _db.Sync(66, 0, 80));

            Assert.Empty(_db.PayrollRows("select * from BudgetAll"));
        }

        private void AddPermission(long id, byte mainType = 0, long? cancelRequestNumber = null)
        {
            // Approved by the department. MainType 0 is a new request and 1 a cancel of
            // CancelRequestNumber. EquivalentDate is 2026-03-06, which the payroll row must carry
            // unchanged.
            _db.AddBranch("WF_PermissionRequest", new { PermissionRequestId = id, EmployeeId = 7, DepartmentApproval = 1, MainType = mainType, CancelRequestNumber = cancelRequestNumber, PermissionsDate = March1, TimeFrom = "08:30:00", TimeTo = "10:00:00", TotalMinutes = 90, PYear = 2026, Period = 3, EquivalentDate = March1.AddDays(5) });
        }

        [Fact]
        public void Sync_Permission_CopiesApprovedRequestOnce()
        {
            AddPermission(501);

            _db.Sync(2);
            // Clearing the flag makes the second Sync pick the request up again. The single
            // payroll row shows that a request already present by WebLinkSerial is not copied
            // twice.
            Databases.Execute(_db.Branch, "update WF_PermissionRequest set IsSynced = 0");
            _db.Sync(2);

            var row = _db.PayrollRows("select * from TimePermissions").Single();
            // Serial 1 is the first payroll row. The times lose their seconds, so "08:30:00" is
            // stored as "08:30".
            Assert.Equal((1L, "08:30", "10:00", 501L, 7L, "2026-03-06 00:00:00"), (row.MySerial, row.TimeFrom, row.TimeTo, row.WebLinkSerial, row.EmployeeCode, row.EquivalentDate));
            Assert.Null(row.Approved2);
            Assert.Equal(1, _db.IsSynced("WF_PermissionRequest", "PermissionRequestId", 501));
        }

        [Fact]
        public void Sync_Permission_WithoutApprovalStep_ArrivesApproved()
        {
            // With no approval step configured, the payroll row is written already approved, with
            // a fixed comment.
            AppConfiguration.PermissionNeedApprove = false;
            AddPermission(501);

            _db.Sync(2);

            var row = _db.PayrollRows("select * from TimePermissions").Single();
            Assert.Equal((1L, "Permission dont need to approve"), (row.Approved2, row.Approved2Comment));
        }

        [Fact]
        public void Sync_PermissionCancel_DeletesThePayrollRow()
        {
            // Two payroll rows: 501 is the one the cancel targets and 600 is unrelated, so it must
            // survive.
            _db.AddPayroll("TimePermissions", new { MySerial = 1, WebLinkSerial = 501 });
            _db.AddPayroll("TimePermissions", new { MySerial = 2, WebLinkSerial = 600 });
            AddPermission(502, 1, 501);

            // Main type 1 syncs the cancel request 502, which removes only the row whose
            // WebLinkSerial is 501.
            _db.Sync(2, 1);

            Assert.Equal(600L, _db.PayrollRows("select * from TimePermissions").Single().WebLinkSerial);
        }
        #endregion

        #region Vacations
        /// <summary>
        /// Seeds a vacation plus its author in SecurityUser and two signatures. Step 2 is inserted
        /// before step 1, so a test can tell whether the sync picks the signature by step number or
        /// by insert order.
        /// </summary>
        private void AddVacation(long id, long unitNumber, byte mainType = 0, bool showVacationTime = false, byte period = 3, DateTime? addDate = null, long? cancelRequestNumber = null)
        {
            _db.AddBranch("SecurityUser", new { SecurityUserCode = id, UserName = $"user{id}", Name = $"User {id}" });
            _db.AddBranch("WF_VacationRequest", new { VacationRequestId = id, VacationTypeId = 1, EmployeeId = 7, FromDate = March1, ToDate = March1.AddDays(2), DaysCount = 3, EffectDaysCount = 3, Comment = "family", AddBy = id, AddDate = addDate, DepartmentApproval = 1, MainType = mainType, CancelRequestNumber = cancelRequestNumber, UnitNumber = unitNumber, ShowVacationTime = showVacationTime, MissionPlaceCode = 5, PYear = 2026, Period = period });
            _db.AddBranch("WF_VacationRequestSignature", new { VacationRequestId = id, StepNumber = 2, UserId = id, SignatureComment = "final" });
            _db.AddBranch("WF_VacationRequestSignature", new { VacationRequestId = id, StepNumber = 1, UserId = id, SignatureComment = "first" });
        }

        [Fact]
        public void Sync_Vacation_CopiesRequestWithSignaturesOncePerUnit()
        {
            // Requests 10 and 11 share unit number 100. Only the first one synced is copied, even
            // though 11 is added after the first Sync.
            AddVacation(10, 100);

            _db.Sync(11);
            AddVacation(11, 100);
            _db.Sync(11);

            var row = _db.PayrollRows("select * from VacationRequest").Single();
            // Approved1 comes from the step-2 signature ("final") and the full name from
            // SecurityUser. The payroll serial is the double 1.0.
            Assert.Equal((1.0, 10L, "User 10", "final", "family"), (row.Serial, row.WebLinkSerial, row.Approved1UserFullName, row.Approved1Comment, row.Comment));
            // Both signatures of request 10 link to payroll serial 1, and request 11 adds none.
            Assert.Equal(new long[] { 1, 1 }, _db.PayrollRows("select LinkSerial from VacationsRequestsSignatures").Select(x => (long)x.LinkSerial));
            Assert.Equal(1, _db.IsSynced("WF_VacationRequest", "VacationRequestId", 10));
        }

        [Theory]
        [InlineData(false, "Transactions")]
        [InlineData(true, "WebTransactions")]
        public void Sync_VacationWithMission_AddsMissionAmountWhenLastPeriodIsClosed(bool isWebTransaction, string table)
        {
            // The flag chooses whether the mission amount goes to Transactions or to
            // WebTransactions.
            AppConfiguration.IsWebTransaction = isWebTransaction;
            // Closing 2025/12 is the period before the vacation's 2026/1. The mission amount is
            // expected because that last period is closed.
            _db.AddPayroll("Closing", new { PYear = 2025, Period = 12 });
            _db.AddBranch("WF_MissionPlace", new { MissionPlaceCode = 5, BandCode = 40 });
            _db.AddBranch("Employees", new { EmployeeCode = 7, LevelCode = 2 });
            // Employee 7 has level 2, so mission place 5 pays 300. Band 40 comes from the mission
            // place.
            _db.AddBranch("WF_MissionPlaceLevel", new { MissionPlaceCode = 5, LevelCode = 2, Amount = 300 });
            AddVacation(10, 100, showVacationTime: true, period: 1, addDate: March1.AddHours(9));

            _db.Sync(11);

            var row = _db.PayrollRows($"select * from {table}").Single();
            // TransactionDate is the date part of AddDate: 09:00 on March 1 becomes 2026-03-01
            // 00:00:00. WebLinkSerial holds request id 10.
            Assert.Equal((40L, 300.0, 10.0, "2026-03-01 00:00:00"), (row.BandCode, row.Amount, row.WebLinkSerial, row.TransactionDate));
        }

        [Fact]
        public void Sync_VacationCancel_LinksOriginalAndDropsItsMissionRows()
        {
            _db.AddPayroll("VacationRequest", new { Serial = 1, EmployeeCode = 7, WebLinkSerial = 10 });
            // The mission transaction of request 10 is tagged with AddBy "Web VacationRequest",
            // which is what the cancel looks for.
            _db.AddPayroll("Transactions", new { Serial = 1, EmployeeCode = 7, WebLinkSerial = 10, AddBy = "Web VacationRequest" });
            AddVacation(11, 101, mainType: 1, cancelRequestNumber: 10);

            _db.Sync(11);

            var rows = _db.PayrollRows("select * from VacationRequest order by Serial");
            // The cancel becomes payroll serial 2. The original row's CalcelLink points to it, and
            // the cancel row itself has none.
            Assert.Equal((2.0, null), (rows[0].CalcelLink, rows[1].CalcelLink));
            Assert.Equal("Cancel Request", rows[1].Comment);
            Assert.Empty(_db.PayrollRows("select * from Transactions"));
        }

        [Fact]
        public void Sync_VacationFailingInsideTheScope_LeavesNothingBehindAndGoesOn()
        {
            // With 2026/2 closed, request 10 (period 3, mission time shown) takes the mission
            // path. With no mission place data seeded it fails, while request 11 goes on.
            _db.AddPayroll("Closing", new { PYear = 2026, Period = 2 });
            AddVacation(10, 100, showVacationTime: true);
            AddVacation(11, 101);

            // The failure surfaces only after the other requests are processed, wrapped in an
            // AggregateException.
            Assert.Throws<AggregateException>(() => _db.Sync(11));

            // Nothing of request 10 survives. Only request 11's row and its two signatures remain,
            // and only 11 is flagged as synced.
            Assert.Equal(11L, _db.PayrollRows("select * from VacationRequest").Single().WebLinkSerial);
            Assert.Equal(2, _db.PayrollRows("select * from VacationsRequestsSignatures").Count);
            Assert.Equal((0L, 1L), (_db.IsSynced("WF_VacationRequest", "VacationRequestId", 10), _db.IsSynced("WF_VacationRequest", "VacationRequestId", 11)));
        }
        #endregion

        #region Overtime
        [Fact]
        public void Sync_OverTime_WritesOneRowPerNewDay()
        {
            // Payroll already holds serial 7 for employee 7 on March 2. The request spans March 1
            // to March 3.
            _db.AddPayroll("OverTimeRequests", new { Serial = 7, EmployeeCode = 7, RequestDate = March1.AddDays(1) });
            _db.AddBranch("WF_OverTimeRequest", new { OverTimeRequestId = 20, EmployeeId = 7, RequestDate = March1, RequestDateTo = March1.AddDays(2), DepartmentApproval = 1, MainType = 0, TimeFrom = "17:00:00", TimeTo = "19:30:00", MinutesCount = 150, RecordAddBy = "ali", RecordLastChangeBy = "sara", TrackCode = 5, AddDateHijri = "1447/09/11" });

            _db.Sync(3);

            var rows = _db.PayrollRows("select * from OverTimeRequests order by RequestDate");
            // Ordered by date: March 1 gets the new serial 8, March 2 keeps 7 and is not
            // rewritten, and March 3 gets 9.
            Assert.Equal(new long[] { 8, 7, 9 }, rows.Select(x => (long)x.Serial));
            Assert.Equal(("17:00", "19:30", 150.0), (rows[0].TimeFrom, rows[0].TimeTo, rows[0].MinutesCount));
            // Both new rows carry the request's audit fields, including the Hijri date text
            // unchanged.
            foreach (var row in new[] { rows[0], rows[2] })
                Assert.Equal(("ali", "sara", 5L, "1447/09/11"), (row.RecordAddBy, row.RecordLastChangeBy, row.TrackCode, row.AddDateHijri));
            Assert.Equal(1, _db.IsSynced("WF_OverTimeRequest", "OverTimeRequestId", 20));
        }

        [Fact]
        public void Sync_OverTime_WithFinalApprovalRequired_WritesNothing()
        {
            // When final approval is required, type 3 writes nothing. Those requests are left for
            // the final-approval sync, type 20.
            _db.AddBranch("ConfigParameter", new { ConfigKey = "WF_OverTimeFinalRequired", ConfigValue = "true" });
            _db.AddBranch("WF_OverTimeRequest", new { OverTimeRequestId = 20, EmployeeId = 7, RequestDate = March1, DepartmentApproval = 1, MainType = 0 });

            _db.Sync(3);

            Assert.Empty(_db.PayrollRows("select * from OverTimeRequests"));
        }

        private void Configure(string key, string value) => _db.AddBranch("ConfigParameter", new { ConfigKey = key, ConfigValue = value });

        // A finally approved request whose newest final signature holds the given minutes.
        private void AddFinal(long id, int type, int effect, double? actual = 600, double morning = 0, double evening = 0, DateTime? vacationDate = null)
        {
            // FinalApproval 1 marks it as finally approved. OvertimeEffectCode picks balance (1),
            // balance plus money (2) or money (3), as the tests below show. VacationDate is only
            // used by the vacation-related test.
            _db.AddBranch("WF_OverTimeRequest", new { OverTimeRequestId = id, EmployeeId = 7, RequestDate = March1, RecordAddDate = March1, DepartmentApproval = 1, MainType = 0, FinalApproval = 1, OvertimeTypeCode = type, OvertimeEffectCode = effect, PYear = 2026, Period = 3, CostCenter = 12, VacationCode = 4, VacationDate = vacationDate, SecondVacationDate = vacationDate?.AddDays(1) });
            // The older signature holds 300 minutes. The test results show that the newest one, id
            // * 10 + 2, is the one read.
            _db.AddBranch("WF_OverTimeRequestFinalSignature", new { OverTimeRequestFinalSignatureId = id * 10 + 1, OverTimeRequestId = id, ActualMinutes = 300 });
            _db.AddBranch("WF_OverTimeRequestFinalSignature", new { OverTimeRequestFinalSignatureId = id * 10 + 2, OverTimeRequestId = id, ActualMinutes = actual, ActualMinutesMorning = morning, ActualMinutesEvening = evening });
        }

        private void ConfigureFinal(bool placement = false)
        {
            Configure("WF_OverTimeFinalRequired", "true");
            // An 8-hour shift is 480 minutes.
            Configure("WF_OverTimeNumberShiftHours", "8");
            Configure("WF_PlacementOvertimeFinalHoursToShifthours", placement ? "true" : "false");
            // Overtime types 1, 8 and 9 map to bands 31, 38 and 39.
            foreach (var code in new[] { 1, 8, 9 })
                _db.AddBranch("WF_OvertimeType", new { OvertimeTypeCode = code, BandCode = 30 + code });
        }

        /// <summary>
        /// Placement off gives a balance of 1.0 for 600 minutes. Placement on gives the full ratio,
        /// 600 / 480 = 1.25 shifts.
        /// </summary>
        [Theory]
        [InlineData(false, 1.0)]
        [InlineData(true, 1.25)]
        public void Sync_OverTimeFinal_BalanceEffect_AddsSpecialBalance(bool placement, double balance)
        {
            ConfigureFinal(placement);
            AddFinal(21, 1, 1);

            _db.Sync(20);

            var row = _db.PayrollRows("select * from VacationSpecialBalance").Single();
            Assert.Equal((balance, 21L, 3L), (row.Balance, row.WebRequestId, row.WebRequestType));
            // A balance-only effect pays nothing into Transactions.
            Assert.Empty(_db.PayrollRows("select * from Transactions"));
            Assert.Equal(1, _db.IsSynced("WF_OverTimeRequest", "OverTimeRequestId", 21));
        }

        [Fact]
        public void Sync_OverTimeFinal_BalanceAndMoneyEffect_PaysMinutesOverTheShift()
        {
            ConfigureFinal();
            AddFinal(21, 1, 2);

            _db.Sync(20);

            Assert.Equal(1.0, _db.PayrollRows("select * from VacationSpecialBalance").Single().Balance);
            var row = _db.PayrollRows("select * from Transactions").Single();
            // Effect 2 books one shift as balance and pays the rest: 600 − 480 = 120 minutes on
            // band 31 (type 1).
            Assert.Equal((120.0, 31L), (row.Amount, row.BandCode));
        }

        [Fact]
        public void Sync_OverTimeFinal_MoneyEffect_OfOneRequestId()
        {
            ConfigureFinal();
            AddFinal(21, 1, 3);
            AddFinal(22, 1, 3);

            // The third argument limits the sync to request 21, so request 22 stays unsynced.
            _db.Sync(20, 0, 21);

            var row = _db.PayrollRows("select * from Transactions").Single();
            // Amount is the full 600 minutes, and cost center 12 becomes SpecialCostCenter.
            Assert.Equal((600.0, 31L, 21.0, 12L), (row.Amount, row.BandCode, row.WebLinkSerial, row.SpecialCostCenter));
            Assert.Equal(1, _db.IsSynced("WF_OverTimeRequest", "OverTimeRequestId", 21));
            Assert.Equal(0, _db.IsSynced("WF_OverTimeRequest", "OverTimeRequestId", 22));
        }

        [Fact]
        public void Sync_OverTimeFinal_FailingRequest_IsReportedAfterTheOthers()
        {
            ConfigureFinal();
            AddFinal(21, 1, 3);
            AddFinal(22, 1, 3);
            // Without an overtime type, request 21 has no band and fails. Request 22 is still
            // written and flagged, and the exception is raised afterwards.
            Databases.Execute(_db.Branch, "update WF_OverTimeRequest set OvertimeTypeCode = null where OverTimeRequestId = 21");

            Assert.Throws<AggregateException>(() => _db.Sync(20));

            Assert.Equal(22.0, _db.PayrollRows("select * from Transactions").Single().WebLinkSerial);
            Assert.Equal((0L, 1L), (_db.IsSynced("WF_OverTimeRequest", "OverTimeRequestId", 21), _db.IsSynced("WF_OverTimeRequest", "OverTimeRequestId", 22)));
        }

        [Fact]
        public void Sync_OverTimeFinal_MoneyEffect_KeepsEachRequestsFraction()
        {
            ConfigureFinal();
            // Null actual minutes become 0.0, and 95.5 keeps its fraction, so the amounts are not
            // rounded.
            AddFinal(21, 1, 3, actual: null);
            AddFinal(22, 1, 3, actual: 95.5);

            _db.Sync(20);

            var rows = _db.PayrollRows("select * from Transactions order by WebLinkSerial");
            Assert.Equal(new[] { 0.0, 95.5 }, rows.Select(x => (double)x.Amount));
        }

        [Theory]
        [InlineData(false, "Transactions")]
        [InlineData(true, "WebTransactions")]
        public void Sync_OverTimeFinal_TwoShifts_PaysMorningAndEveningBands(bool isWebTransaction, string table)
        {
            AppConfiguration.IsWebTransaction = isWebTransaction;
            ConfigureFinal();
            // This row for another employee holds serial 40, so the new serials continue at 41 and
            // 42.
            _db.AddPayroll(table, new { Serial = 40, EmployeeCode = 8, Amount = 10 });
            // Type 11 is split into a morning amount and an evening amount.
            AddFinal(21, 11, 3, morning: 240, evening: 360);

            _db.Sync(20);

            var rows = _db.PayrollRows($"select * from {table} where WebLinkSerial = 21 order by Serial");
            // Morning pays 240 on band 38 (type 8) and evening pays 360 on band 39 (type 9).
            Assert.Equal(new[] { (41L, 38L, 240.0), (42L, 39L, 360.0) }, rows.Select(x => ((long)x.Serial, (long)x.BandCode, (double)x.Amount)));
            Assert.Equal(1, _db.IsSynced("WF_OverTimeRequest", "OverTimeRequestId", 21));
        }

        [Fact]
        public void Sync_OverTimeFinal_WebTransactions_SkipZeroAmounts()
        {
            AppConfiguration.IsWebTransaction = true;
            ConfigureFinal();
            // In WebTransactions the zero morning amount is not written, so only the 90-minute
            // evening row on band 39 appears.
            AddFinal(21, 11, 3, morning: 0, evening: 90);

            _db.Sync(20);

            var row = _db.PayrollRows("select * from WebTransactions").Single();
            Assert.Equal((39L, 90.0, 161L), (row.BandCode, row.Amount, row.LinkType));
        }

        [Fact]
        public void Sync_OverTimeFinal_RelatedToVacation_BooksTheFreedDays()
        {
            ConfigureFinal();
            Configure("WF_OvertimeRelatedIsToVacation", "true");
            // With the vacation link on, type 5 frees vacation days on March 5 and March 6
            // (SecondVacationDate is one day later).
            AddFinal(21, 5, 3, vacationDate: March1.AddDays(4));

            _db.Sync(20);

            var rows = _db.PayrollRows("select * from VacationRequest order by Serial");
            // Each freed day becomes its own one-day VacationRequest row with vacation code 4. The
            // second row gets serial 2.0.
            Assert.Equal(new[] { "2026-03-05 00:00:00", "2026-03-06 00:00:00" }, rows.Select(x => (string)x.FromDate));
            Assert.Equal((2.0, 7L, 4L, 1.0), (rows[1].Serial, rows[1].EmployeeCode, rows[1].VacationCode, rows[1].DaysCount));
        }
        #endregion
    }
}
