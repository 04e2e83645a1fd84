/*
 * Copies approved workflow requests from a branch database into a payroll database.
 * SyncRequestWithPayRoll routes a request type code to one handler per request type. Each handler
 * queries branch rows that are department-approved or finally approved and not yet synced,
 * optionally narrowed to one id, and maps them to payroll models. It then checks payroll for an
 * existing matching row and inserts or updates payroll tables, taking new serials as the current
 * maximum plus one. Most handlers then set IsSynced=1 on the branch row, outside any
 * TransactionScope that wrapped the payroll writes. The vacation and final-overtime handlers
 * collect per-request exceptions and throw them together as an AggregateException. The only
 * instance state is the WorkflowContext, which Dispose releases.
 */
using DAL.Workflow.ApplicationContext;
using DAL.Workflow.Entities;
using DAL.Workflow.IRepositories;
using DAL.Workflow.Models;
using SharedKernel.Global.Helper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Transactions;
using Dapper;

using DALTATO.Dapper;
using DAL.Workflow.Entities.RecruitRequests;
using Models.Workflow.Enums;

namespace DAL.Workflow.Repositories
{
    /// <summary>
    /// Implements ISyncWithPayRollRepo and owns the injected WorkflowContext only to dispose it;
    /// every sync method reaches the databases through the connection strings it is given, using
    /// Dapper and DapperDataLayer, never through the context.
    /// </summary>
    public class SyncWithPayRollRepo : ISyncWithPayRollRepo, IDisposable
    {

        /// <summary>
        /// Set by the constructor and cleared to null by Dispose(true), which is what makes a
        /// second Dispose call return early.
        /// </summary>
        private WorkflowContext _context;
        /// <summary>
        /// Copies department-approved, open, unsynced permission requests that are not linked to a
        /// cancellation into payroll TimePermissions, one TransactionScope per request, and then
        /// flags each one IsSynced in the branch. A permissionRequestId of 0 or less syncs every
        /// matching row; a positive id narrows the query to that single request.
        /// </summary>
        public void SyncPermissionRequestWithPayRoll(string branchConnectionString, string payrollConnectionString, byte mainType, bool permissionNeedApprove, long permissionRequestId)
        {
            // MainType 1 rows go through a separate query and a delete path, so none of the insert
            // logic below runs for them.
            if (mainType == 1)
            {
                SyncCancelPermissionRequestWithPayRoll(branchConnectionString, payrollConnectionString, permissionNeedApprove, permissionRequestId);
                return;
            }
            // The query is built as text line by line; every column selected here has to match a
            // property of PermissionRequestModel for Dapper to fill it.
            var createSql = new StringBuilder();
            createSql.AppendLine(" SELECT PermissionRequestId ,EmployeeId ,AddBy ,AddDate ,DepartmentApproval ,HRApproval ,HRApprovalUserId ,HRApprovalDate ");
            createSql.AppendLine(" ,HRApprovalComment ,MainType ,Status ,CancelRequestNumber ,AddDateHijri ,HRApprovalDateHijri ,TrackCode ");
            // Reason is wrapped in isnull so that rows with no reason arrive as an empty string,
            // and the Replace call in the mapping below never receives null.
            createSql.AppendLine(" ,isnull(Reason,'') Reason ,PermissionsDate ,TimeFrom ,TimeTo ,TotalMinutes ,TotalMinutesActual ,LastChangeBy ");
            createSql.AppendLine(" ,ChangeDate ,ComeLateOrOutEarly ,TimePermissionCode ,Closed ,EquivalentDate ,CurrentBalance ,NewBalance ,PermissionsDateHijri ");
            createSql.AppendLine(" ,PYear ,Period,InsteadTimeSignCode,PartShiftNo  ");
            createSql.AppendLine(" FROM dbo.WF_PermissionRequest  ");
            // NULL in Closed or CancelRequestNumber counts as open and as not cancelled, the same
            // as 0; only rows that pass every one of these conditions are read.
            createSql.AppendLine("  where  DepartmentApproval=1  and MainType=0 and IsSynced=0 and  (Closed is null or Closed=0) and  (CancelRequestNumber is null or CancelRequestNumber=0)");
            if (permissionRequestId > 0)
            {
                // permissionRequestId is a long, so it is written into the SQL text as plain
                // digits and needs no quoting.
                createSql.AppendLine($" and PermissionRequestId={permissionRequestId} ");
            }

            // The branch rows are read in full into a list before any payroll work starts, so rows
            // the branch changes during the loop are not seen until the next run.
            var permissionReqs = DapperDataLayer.Query<PermissionRequestModel>(branchConnectionString, createSql.ToString()).ToList();
            if (permissionReqs.Count == 0)
            {
                return;
            }

            // WebLinkSerial carries the branch PermissionRequestId into payroll. It is the key for
            // finding an existing payroll row and for flagging the branch row later. TimeFrom and
            // TimeTo are turned into text and cut to their first five characters, so a value whose
            // text is 08:30:00 becomes 08:30. Single quotes in Reason are replaced by backticks.
            var timePermissionModels = permissionReqs.Select(s => new TimePermissionsModel
            {
                WebLinkSerial = (int)s.PermissionRequestId,
                EmployeeCode = s.EmployeeId,
                PermissionsDate = s.PermissionsDate,
                TimeFrom = s.TimeFrom.ToString().Substring(0, 5),
                TimeTo = s.TimeTo.ToString().Substring(0, 5),
                TotalMinutes = s.TotalMinutes,
                MainType = s.MainType,
                Status = s.Status,
                TotalMinutesActual = s.TotalMinutesActual,
                CurrentBalance = s.CurrentBalance,
                NewBalance = s.NewBalance,
                PermissionsDateHijri = s.PermissionsDateHijri,
                Approved1 = s.DepartmentApproval,
                Approved2 = s.HRApproval,
                Approved2Comment = s.HRApprovalComment,
                Approved2Date = s.HRApprovalDate,
                Closed = s.Closed,
                ComeLateOrOutEarly = s.ComeLateOrOutEarly,
                TimePermissionCode = s.TimePermissionCode,
                Period = s.Period,
                PYear = s.PYear,
                ChangeDate = s.ChangeDate,
                AddDate = s.AddDate,
                EquivalentDate = s.EquivalentDate,
                Reason = s.Reason.Replace("'", "`"),
                InsteadOfTimeSignCode = (byte?)s.InsteadTimeSignCode,
                PartCode = s.PartShiftNo
            }).ToList();

            // Each request gets fresh counters and its own TransactionScope, so the payroll insert
            // for one request commits or rolls back apart from the others.
            foreach (var item in timePermissionModels)
            {
                int numberOfEffectedRow = 0;
                int CountPermissionInPayroll = 0;
                // The SqlConnection is opened by Dapper inside this scope and enlists in the
                // ambient transaction; if Complete is not reached, disposing the scope rolls back
                // whatever the connection wrote.
                using (var scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    using (IDbConnection cn = new SqlConnection(payrollConnectionString))
                    {
                        // Counts payroll rows that already carry this WebLinkSerial. A non-zero
                        // count means an earlier run inserted the request, so the insert is
                        // skipped but the branch row is still flagged below.
                        CountPermissionInPayroll = cn
                                                    .Query<int>("SELECT  MySerial from dbo.TimePermissions where WebLinkSerial=@WebLinkSerial ", new { WebLinkSerial = item.WebLinkSerial })
                                                    .Count();
                        // Only a request with no payroll row yet gets a serial and an insert; the
                        // serial lookup runs on the same enlisted connection.
                        if (CountPermissionInPayroll == 0)
                        {

                            // When the setting says permissions need no further approval, the row
                            // goes to payroll already second-approved, with a fixed comment and
                            // the current UTC date with its time part cut off.
                            if (!permissionNeedApprove)
                            {
                                // These assignments change the mapped model in memory only; the
                                // branch row keeps its own HRApproval value.
                                item.Approved2 = 1;
                                item.Approved2Comment = "Permission dont need to approve";
                                item.Approved2Date = DateTime.UtcNow.Date;
                            }
                            // Sync TimePermission With PayRoll
                            var maxSerial = cn.Query<int>("SELECT  isnull(Max(MySerial),0) from dbo.TimePermissions ").FirstOrDefault();

                            // The new serial is the payroll maximum plus one. For an empty table
                            // isnull returns 0, so the first row gets 1; with 250 as the current
                            // maximum the row gets 251.
                            item.MySerial = maxSerial + 1;
                            // MDT is local server time, unlike the UTC date used for Approved2Date
                            // above.
                            item.MDT = DateTime.Now;
                            var script2 = new StringBuilder();
                            script2.AppendLine(" INSERT INTO dbo.TimePermissions ");
                            script2.AppendLine("  (MySerial ,EmployeeCode ,Reason ,PermissionsDate ,TimeFrom ,TimeTo ,TotalMinutes ,TotalMinutesActual ");
                            script2.AppendLine("       ,AddDate  ,ChangeDate ,MainType ,ComeLateOrOutEarly ,TimePermissionCode ,Closed ,EquivalentDate ");
                            script2.AppendLine("   ,Approved1 ,Approved1Date ,Approved1Comment ,Approved2 ,Approved2Date ,Approved2Comment ,Status");
                            script2.AppendLine("  ,CurrentBalance ,NewBalance ,PermissionsDateHijri ,PYear ,Period,InsteadOfTimeSignCode,PartCode,MDT,WebLinkSerial) ");
                            script2.AppendLine("VALUES");
                            script2.AppendLine("          (@MySerial, @EmployeeCode, @Reason, @PermissionsDate, @TimeFrom, @TimeTo, @TotalMinutes, @TotalMinutesActual,");
                            script2.Append("    @AddDate,  @ChangeDate, @MainType, @ComeLateOrOutEarly, @TimePermissionCode, @Closed, @EquivalentDate,  ");
                            script2.Append("     @Approved1,  @Approved1Date, @Approved1Comment, @Approved2,  @Approved2Date, @Approved2Comment, @Status, @CurrentBalance, ");
                            script2.Append("    @NewBalance, @PermissionsDateHijri, @PYear, @Period,@InsteadOfTimeSignCode,@PartCode,@MDT,@WebLinkSerial )  ");
                            // Dapper binds each @name in the statement to the same-named property
                            // of item; the return value is the number of rows inserted, normally
                            // 1.
                            numberOfEffectedRow = cn.Execute(script2.ToString(), item);
                        }

                    }

                    // Complete and the branch update are skipped only when nothing was inserted
                    // and no payroll row existed before. continue leaves the using block, so the
                    // scope is disposed without Complete. When a payroll row already existed, the
                    // scope completes with no writes and the branch row is still flagged.
                    if (numberOfEffectedRow == 0 && CountPermissionInPayroll == 0)
                        continue;
                    // Commits the insert; this is the point after which the payroll row is
                    // permanent.
                    scope.Complete();
                }
                // Runs on the branch database after the payroll commit. If this update fails, the
                // payroll row stays, and the next run finds it by WebLinkSerial, skips the insert
                // and flags the branch row then.
                DapperDataLayer.Execute(branchConnectionString, $"update  WF_PermissionRequest set  IsSynced =1 where PermissionRequestId={item.WebLinkSerial}");

            }
        }

        /// <summary>
        /// Handles cancellation permission requests. Each one points through CancelRequestNumber at
        /// the original request id, which is the WebLinkSerial of the payroll row to remove.
        /// permissionNeedApprove is accepted but not read here.
        /// </summary>
        private void SyncCancelPermissionRequestWithPayRoll(string branchConnectionString, string payrollConnectionString, bool permissionNeedApprove, long permissionRequestId)
        {
            // Only the id, the employee and the cancellation link are needed, so the query reads
            // just those three columns.
            var createSql = new StringBuilder();
            createSql.AppendLine(" SELECT PermissionRequestId ,EmployeeId ,CancelRequestNumber ");
            createSql.AppendLine(" FROM dbo.WF_PermissionRequest  ");
            // Unlike the insert path, this filter does not check Closed or CancelRequestNumber,
            // only approval, the unsynced flag and MainType 1.
            createSql.AppendLine("  where  DepartmentApproval=1  and IsSynced=0  and MainType=1 ");
            if (permissionRequestId > 0)
            {
                // The optional id narrows the query to one cancellation request, exactly as in the
                // insert path.
                createSql.AppendLine($" and PermissionRequestId={permissionRequestId} ");
            }

            // An empty result ends the method before any payroll connection is opened.
            var cancelPermissionreqs = DapperDataLayer.Query<PermissionRequestModel>(branchConnectionString, createSql.ToString()).ToList();
            if (cancelPermissionreqs.Count == 0)
            {
                return;
            }
            // Each cancellation request opens and disposes its own payroll connection.
            foreach (var cancelReq in cancelPermissionreqs)
            {
                // No TransactionScope surrounds this connection, so each statement commits on its
                // own.
                using (IDbConnection cn = new SqlConnection(payrollConnectionString))
                {
                    // Looks up the original request's payroll row through the cancellation link
                    // rather than through the cancel request's own id.
                    var payrollRowCount = cn.Query<int>("SELECT  MySerial from dbo.TimePermissions where WebLinkSerial=@WebLinkSerial ", new { WebLinkSerial = cancelReq.CancelRequestNumber }).Count();
                    // When no payroll row carries that serial, nothing is deleted and the cancel
                    // row stays unsynced, so every later run reads it again.
                    if (payrollRowCount > 0)
                    {
                        // The delete runs only when a matching payroll row exists. It is not
                        // wrapped in a transaction scope. The cancel row is then marked synced.
                        cn.Execute(" Delete  dbo.TimePermissions  where WebLinkSerial=@WebLinkSerial", new { WebLinkSerial = cancelReq.CancelRequestNumber });
                        // The anonymous object's PermissionRequestId property supplies the
                        // @PermissionRequestId parameter by name.
                        DapperDataLayer.Execute(branchConnectionString, "update WF_PermissionRequest set IsSynced =1 where PermissionRequestId=@PermissionRequestId", new { cancelReq.PermissionRequestId });
                    }

                }

            }


        }

        //MainType==1 false Approved
        public void SyncVacationRequestWithPayRoll(string branchConnectionString, string payrollConnectionString, byte mainType, long unitNumber, bool isWebTransaction)
        {
            // Copies department-approved vacation requests that are unsynced, not HR-approved and
            // not cancelled into payroll VacationRequest, together with their signature rows. For
            // requests with ShowVacationTime set, it may also add a mission transaction. The
            // mainType parameter is not read; new versus cancel comes from each row's own
            // MainType. A unitNumber above 0 narrows the query to that UnitNumber, and the
            // dispatcher passes its requestId here as that number.
            try
            {
                // Column aliases rename branch fields to the payroll model's names, so the same
                // VacationRequestModel can be passed straight to InsertVacationRequest.
                var createSql = new StringBuilder();
                createSql.AppendLine(" SELECT VacationRequestId as WebLinkSerial,VacationTypeId VacationCode, EmployeeId as EmployeeCode, FromDate, ToDate, DaysCount, ");
                createSql.AppendLine("isnull(Comment,'') Comment , AddBy, AddDate, DepartmentApproval as Approved1, HRApproval as Approved2, HRApprovalUserId, HRApprovalDate as Approved2Date, HRApprovalComment as Approved2Comment, ");
                createSql.AppendLine(" MainType, Status, CalcelLink, CancelRequestNumber, CurrentBalance, NewBalance, FromDateHijri, ToDateHijri, AddDateHijri, ");
                createSql.AppendLine(" HRApprovalDateHijri as Approved2DateHijri, ReplacementEmployeeCode, RequesStatus, TrackCode, StepNumber, SalaryAdvanceRequired, AirTicketRequired,  ");
                createSql.AppendLine(" Canceled,UnitNumber,ShowVacationTime,MissionPlaceCode,PYear,Period,EffectDaysCount as DaysCount,SecurityUser.UserName as AddBy");
                createSql.AppendLine(" FROM dbo.WF_VacationRequest inner join SecurityUser on SecurityUser.SecurityUserCode=WF_VacationRequest.AddBy  ");
                // The inner join on SecurityUser in the FROM line drops any request whose AddBy
                // has no matching SecurityUserCode, so such requests are never read or synced.
                createSql.AppendLine("   where  DepartmentApproval=1 and IsSynced=0  and (HRApproval=0 or HRApproval is null)  and(Canceled=0 or Canceled is null) ");

                // Here the filter is on UnitNumber, not on the request id, so every branch request
                // sharing that unit number is read.
                if (unitNumber > 0)
                {
                    createSql.AppendLine($" and UnitNumber={unitNumber} ");
                }

                // An empty result returns before any payroll query runs.
                var vacationReqs = DapperDataLayer.Query<VacationRequestModel>(branchConnectionString, createSql.ToString()).ToList();
                if (vacationReqs.Count == 0)
                {//No Item to sync Exit Procedure
                    return;
                }


                // Exceptions are collected per request so the remaining requests still run. A
                // request that threw is not flagged IsSynced and is picked up again on the next
                // run.
                var failures = new List<Exception>();
                // Every step for one request, lookups included, sits inside the try below, so any
                // failure is recorded against that request alone.
                foreach (var vacationRequest in vacationReqs)
                {
                    try
                    {
                        //Check If Unit Number duplicated
                        var checkDuplicatedUnit = DapperDataLayer.Query<bool>(payrollConnectionString, "SELECT Serial from dbo.VacationRequest where UnitNumber=@UnitNumber", new Dictionary<string, object>() { { "UnitNumber", vacationRequest.UnitNumber } }).Any();
                        // When payroll already has a VacationRequest with this UnitNumber, every
                        // insert is skipped. Execution falls through to the IsSynced update, so
                        // reruns do not create the request twice.
                        if (!checkDuplicatedUnit)
                        {
                            // Set to true only when the previous payroll period is found in
                            // Closing; it is then passed on to decide whether the mission
                            // transaction is written.
                            bool IsCloseMonthInPayRoll = false;
                            // Filled in two steps: band and amount from the branch in
                            // PrepareEmployeeTransaction, then serial, dates and fixed fields in
                            // AddMissionAmountToTransaction.
                            var trans = new TransactionsModel();

                            // Selects signature rows with aliases matching the payroll signature
                            // table's column names, so each row can be inserted without mapping.
                            var stmt1 = new StringBuilder();
                            stmt1.AppendLine(" SELECT VacationRequestId as LinkSerial,StepNumber as SignerNumber,SecurityUser.UserName as UserName, ");
                            stmt1.AppendLine(" SecurityUser.Name as UserFullName,SecurityUser.Arabic_Name as UserArabic_Name,Approved,SignatureDate as SignDate, ");
                            stmt1.AppendLine(" SignatureTime as SignTime,SignatureComment as SignComment,Turn,SignatureDateHijri as SignDatehijri  ");
                            stmt1.AppendLine(" FROM dbo.WF_VacationRequestSignature ");
                            stmt1.AppendLine(" left join SecurityUser on SecurityUser.SecurityUserCode=WF_VacationRequestSignature.UserId ");
                            // The subquery matches on UnitNumber, so signatures of every branch
                            // request sharing this unit number are gathered for this one payroll
                            // request.
                            stmt1.AppendLine($" where  VacationRequestId in (select VacationRequestId from WF_VacationRequest where UnitNumber={vacationRequest.UnitNumber} )");


                            // All signatures are loaded first; the newest one feeds the Approved1
                            // fields, and every one is copied to payroll inside the scope.
                            var itemSigns = DapperDataLayer.Query<VacationsRequestsSignatureModel>(branchConnectionString, stmt1.ToString()).ToList();
                            // The signature with the highest SignerNumber is taken as the last
                            // approver. Its name, comment and date become the Approved1 fields. If no
                            // signature row exists, this is null and the next lines throw, which the
                            // catch below records for this request.
                            var itemLastSign = itemSigns.OrderByDescending(x => x.SignerNumber).FirstOrDefault();

                            // Create new Serial For Vacation Request
                            var maxSerial = DapperDataLayer.Query<double>(payrollConnectionString, " SELECT  isnull(Max(Serial),0) from dbo.VacationRequest ").FirstOrDefault();
                            // Serial is a double here. For an empty payroll table isnull gives 0
                            // and the new serial is 1; the same value is later passed to
                            // ManageEmployeeTransaction as the cancel link.
                            maxSerial++;
                            vacationRequest.Serial = maxSerial;
                            // MDT is set once here and reused for the request row; each signature
                            // gets its own MDT when it is inserted.
                            vacationRequest.MDT = DateTime.Now;
                            // These three fields come from the signature with the highest
                            // SignerNumber, taken as the last approver.
                            vacationRequest.Approved1UserFullName = itemLastSign.UserFullName;
                            vacationRequest.Approved1Comment = itemLastSign.SignComment;
                            vacationRequest.Approved1Date = itemLastSign.SignDate;


                            // A normal request keeps its comment with single quotes turned into
                            // backticks; Comment is isnull'ed in the query, so Replace never sees
                            // null.
                            if (vacationRequest.MainType == 0)
                            {
                                //Remove '
                                vacationRequest.Comment = vacationRequest.Comment.Replace("'", "`");

                            }
                            else
                            {
                                // Every other MainType, including cancellations, gets this fixed
                                // comment in place of the requester's text.
                                vacationRequest.Comment = "Cancel Request";
                            }

                            // Prepare Special Transaction
                            if (vacationRequest.ShowVacationTime.Value)
                            {
                                // ShowVacationTime.Value throws when the column is null; that
                                // exception is caught per request. Only new requests, MainType 0,
                                // look for a mission amount.
                                if (vacationRequest.MainType == 0)
                                {
                                    // get number of previus year and month
                                    int? previousYear = vacationRequest.Period == 1 ? vacationRequest.PYear - 1 : vacationRequest.PYear;
                                    // The previous period wraps across the year: period 1 of year
                                    // Y gives period 12 of Y-1, while period 5 of Y gives period 4
                                    // of Y.
                                    byte? previousPeriod = (byte?)(vacationRequest.Period == 1 ? 12 : vacationRequest.Period - 1);
                                    // Any row in Closing for that previous year and period counts
                                    // as closed; the query result is only tested with Any.
                                    string stmt5 = $"select * from  Closing  where PYear = {previousYear} and Period={previousPeriod}";
                                    if (DapperDataLayer.Query<bool>(payrollConnectionString, stmt5).Any())
                                    {
                                        IsCloseMonthInPayRoll = true;
                                        // The band and amount are read from the branch now, before
                                        // the transaction scope opens, and kept on trans until the
                                        // mission transaction is written.
                                        PrepareEmployeeTransaction(branchConnectionString, vacationRequest, trans);

                                    }
                                }
                            }

                            // The request insert, the signature inserts and the cancel or mission
                            // follow-ups run while this ambient scope is active. Without Complete
                            // the writes made through it are rolled back.
                            using (var scope = new TransactionScope(TransactionScopeOption.Required))
                            {
                                // InsertVacationRequest opens its own payroll connection and
                                // returns the number of rows it inserted.
                                int numberOfEffectedRow = InsertVacationRequest(vacationRequest, payrollConnectionString);
                                foreach (var itemSign in itemSigns)
                                {
                                    // Each signature is re-pointed from the branch request id to
                                    // the new payroll serial, cast to int.
                                    itemSign.LinkSerial = (int)vacationRequest.Serial;
                                    itemSign.MDT = DateTime.Now;
                                    numberOfEffectedRow += InsertVacationsRequestsSignature(itemSign, payrollConnectionString);
                                }
                                // numberOfEffectedRow sums the request insert and every signature
                                // insert; the follow-ups and Complete run only when that sum is
                                // above 0.
                                if (numberOfEffectedRow > 0)
                                {
                                    // Called before Complete so the cancel link, transaction
                                    // delete or mission insert are part of the same scope.
                                    ManageEmployeeTransaction(payrollConnectionString, isWebTransaction, vacationRequest, trans, IsCloseMonthInPayRoll, maxSerial);
                                    scope.Complete();
                                }
                            }
                        }
                        // Runs for new inserts and for duplicates found by UnitNumber alike; a
                        // request only misses it when an exception was thrown earlier.
                        DapperDataLayer.Execute(branchConnectionString, $"update  WF_VacationRequest set  IsSynced =1 where VacationRequestId={vacationRequest.WebLinkSerial}");
                    }
                    catch (Exception ex)
                    {
                        failures.Add(ex);
                    }
                }
                // All per-request failures surface together, after every request has been tried.
                if (failures.Count > 0)
                {
                    throw new AggregateException(failures);
                }
            }
            catch (Exception)
            {
                // Rethrows unchanged, keeping the original stack trace.
                throw;
            }


        }

        /// <summary>
        /// Runs the payroll follow-ups after a vacation request row is inserted. For a
        /// cancellation, MainType 1, it links the original payroll request to the new serial and
        /// deletes the original's transaction. For a new request with addMissionTransaction true,
        /// it adds the mission amount. Other combinations do nothing.
        /// </summary>
        private void ManageEmployeeTransaction(string payrollConnectionString, bool isWebTransaction, VacationRequestModel vacationRequest, TransactionsModel trans, bool addMissionTransaction, double maxSerial)
        {

            // Only cancellation rows with a positive CancelRequestNumber reach the link and delete
            // below.
            if (vacationRequest.MainType == 1)
            {
                //Update Cancel Link In VacationRequest request Table

                if (vacationRequest.CancelRequestNumber > 0)
                {
                    // CalcelLink on the original payroll request, found by its WebLinkSerial, is
                    // set to the cancel request's new payroll serial. maxSerial is a double
                    // written into the text, so a value of 57 appears as 57.
                    var script = $"update dbo.VacationRequest  set CalcelLink={maxSerial} where  WebLinkSerial={vacationRequest.CancelRequestNumber} ";
                    DapperDataLayer.Execute(payrollConnectionString, script);


                    var script3 = string.Empty;
                    // isWebTransaction picks the same table the mission transaction was written
                    // to, WebTransactions or Transactions.
                    if (isWebTransaction)
                    {
                        // Only rows that AddMissionAmountToTransaction wrote, marked with AddBy
                        // 'Web VacationRequest', for this employee and the original request are
                        // deleted.
                        script3 = $"Delete from dbo.WebTransactions where EmployeeCode={vacationRequest.EmployeeCode} " +
                          $" and WebLinkSerial={vacationRequest.CancelRequestNumber} and AddBy='Web VacationRequest' ";

                    }
                    else
                    {
                        // Same delete against the normal Transactions table, with the same three
                        // conditions.
                        script3 = $"Delete from dbo.Transactions where EmployeeCode={vacationRequest.EmployeeCode} " +
                         $" and WebLinkSerial={vacationRequest.CancelRequestNumber} and AddBy='Web VacationRequest' ";
                    }


                    // If no matching transaction exists, the delete affects no rows and nothing
                    // fails.
                    DapperDataLayer.Execute(payrollConnectionString, script3);


                }
            }

            // The transaction values were prepared only when the previous month was closed, and
            // that is also the only case where the flag passed here is true.
            if (vacationRequest.MainType == 0 && addMissionTransaction)
            {
                AddMissionAmountToTransaction(vacationRequest, payrollConnectionString, trans, isWebTransaction);

            }




        }
        /// <summary>
        /// Reads from the branch, in order, the band for the vacation's mission place, the
        /// employee's level, and the amount for that place and level; the third query depends on
        /// the level from the second.
        /// </summary>
        private static void PrepareEmployeeTransaction(string branchConnectionString, VacationRequestModel vacationRequest, TransactionsModel trans)
        {

            using (IDbConnection cnBranch = new SqlConnection(branchConnectionString))
            {
                // isnull turns a null band into 0, and FirstOrDefault gives 0 when the mission
                // place has no row.
                trans.BandCode = cnBranch.Query<int>("SELECT  isnull(BandCode,0) from dbo.WF_MissionPlace where [MissionPlaceCode]=@MissionPlaceCode", new { MissionPlaceCode = vacationRequest.MissionPlaceCode }).FirstOrDefault();
                // An employee with no branch Employees row gives level 0, which the amount lookup
                // then uses.
                int levelCode = cnBranch.Query<int>("SELECT  [LevelCode] from dbo.Employees where [EmployeeCode]=@EmployeeCode", new { EmployeeCode = vacationRequest.EmployeeCode }).FirstOrDefault();
                // The amount is keyed by place and level together; with no matching row
                // FirstOrDefault leaves Amount at 0.
                trans.Amount = cnBranch.Query<int>("SELECT  [Amount] from dbo.WF_MissionPlaceLevel where [MissionPlaceCode]=@MissionPlaceCode and [LevelCode]=@LevelCode", new { MissionPlaceCode = vacationRequest.MissionPlaceCode, LevelCode = levelCode }).FirstOrDefault();
            }
        }
        //This Method To add sing to Payroll Sign
        public int InsertVacationsRequestsSignature(VacationsRequestsSignatureModel itemSign, string payrollConnectionString)
        {
            // Every column is bound from the same-named property of itemSign, including LinkSerial
            // and MDT that the caller sets just before the call.
            string sql = @"INSERT INTO [dbo].[VacationsRequestsSignatures]
    ([LinkSerial], [SignerNumber], [UserName], [UserFullName], [UserArabic_Name], 
     [Approved], [SignDate], [SignTime], [SignComment], [Turn], [SignDatehijri], [MDT])
VALUES
    (@LinkSerial, @SignerNumber, @UserName, @UserFullName, @UserArabic_Name, 
     @Approved, @SignDate, @SignTime, @SignComment, @Turn, @SignDatehijri, @MDT)";

            using SqlConnection connection = new SqlConnection(payrollConnectionString);

            // Returns the row count from Execute, which the vacation sync adds to its running
            // total; the using declaration disposes the connection when the method ends.
            return connection.Execute(sql, itemSign);
        }

        //This Method To Add Vacation Request in Payroll Database
        public int InsertVacationRequest(VacationRequestModel vacationRequest, string payrollConnectionString)
        {
            // Shared by the vacation sync and by HandleVacationFromOverTimeRequest. Any property
            // the caller did not set, such as the bus ticket fields in the overtime path, is sent
            // with whatever value the model holds.
            string sqlCommand = @"
        INSERT INTO [dbo].[VacationRequest]
        (
            [Serial], [EmployeeCode], [VacationCode], [FromDate], [ToDate], 
            [DaysCount], [Comment], [AddBy], [AddDate], [ToUserNameSigner],
            [Approved1], [Approved1UserFullName], [Approved1Date], [Approved1Comment],
            [Approved2], [Approved2UserFullName], [Approved2Date], [Approved2Comment],
            [MainType], [BusTicketFrom], [BusTicketTo], [Status], [BusDirectionCode],
            [CalcelLink], [CancelRequestNumber], [LeaveTransactionSerial],
            [CurrentBalance], [NewBalance], [FromDateHijri], [ToDateHijri],
            [AddDateHijri], [Approved1DateHijri], [Approved2DateHijri],
            [ReplacementEmployeeCode], [RequesStatus], [TrackCode], [StepNumber],
            [SalaryAdvanceRequired], [AirTicketRequired], [Canceled], [UnitNumber], [MDT],[WebLinkSerial]
        )
        VALUES
        (
            @Serial, @EmployeeCode, @VacationCode, @FromDate, @ToDate, 
            @DaysCount, @Comment, @AddBy, @AddDate, @ToUserNameSigner,
            @Approved1, @Approved1UserFullName, @Approved1Date, @Approved1Comment,
            @Approved2, @Approved2UserFullName, @Approved2Date, @Approved2Comment,
            @MainType, @BusTicketFrom, @BusTicketTo, @Status, @BusDirectionCode,
            @CalcelLink, @CancelRequestNumber, @LeaveTransactionSerial,
            @CurrentBalance, @NewBalance, @FromDateHijri, @ToDateHijri,
            @AddDateHijri, @Approved1DateHijri, @Approved2DateHijri,
            @ReplacementEmployeeCode, @RequesStatus, @TrackCode, @StepNumber,
            @SalaryAdvanceRequired, @AirTicketRequired, @Canceled, @UnitNumber, @MDT,@WebLinkSerial
        )";

            using SqlConnection connection = new SqlConnection(payrollConnectionString);

            // Returns the number of rows inserted; the overtime path ignores it, and the vacation
            // path adds it to its total.
            return connection.Execute(sqlCommand, vacationRequest);
        }

        /// <summary>
        /// This Method  Will Add Special Transaction  For Employee That have special band in payroll
        /// based on  the data in the Branch (Mission Place,Mission Band ,mission Level Amount)
        /// </summary>
        /// <param name="item"></param>
        /// <param name="payrollConnectionString"></param>
        /// <param name="trans"></param>
        private void AddMissionAmountToTransaction(VacationRequestModel item, string payrollConnectionString, TransactionsModel trans, bool isWebTransaction)
        {
            // Completes the mission transaction, whose band and amount are already set, and
            // inserts it into WebTransactions or Transactions. It skips the insert when a row with
            // the same WebLinkSerial, transaction date, employee and band already exists.
            using (IDbConnection cnPayRoll = new SqlConnection(payrollConnectionString))
            {
                // The serial source is chosen by mode, because the two tables keep separate serial
                // sequences.
                int maxSerial = 0;

                if (isWebTransaction)
                {
                    //Add WebTransaction If IsWebTransaction is true Else add Employee Normal Transactions
                    maxSerial = cnPayRoll.Query<int>("SELECT  isnull(Max(Serial),0) from dbo.WebTransactions ").FirstOrDefault();
                }
                else
                {
                    maxSerial = cnPayRoll.Query<int>("SELECT  isnull(Max(Serial),0) from dbo.Transactions ").FirstOrDefault();
                }

                // Serial is the chosen table's maximum plus one; with 41 as the maximum the new
                // row gets 42, and an empty table gives 1.
                trans.Serial = maxSerial + 1;
                trans.PYear = item.PYear;
                trans.Period = item.Period;
                // AddDate and EmployeeCode must be set: .Value throws on null, and the vacation
                // sync records that exception for this request.
                trans.TransactionDate = item.AddDate.Value.Date;
                trans.EmployeeCode = item.EmployeeCode.Value;


                // CalculateType and PayWay are fixed literals for every mission transaction
                // written here.
                trans.CalculateType = 10;
                trans.PayWay = 10;
                trans.LinkSerial = 0;
                // WebLinkSerial holds the branch vacation request id, the same key the cancel path
                // later uses to delete this row.
                trans.WebLinkSerial = item.WebLinkSerial;
                // The comment embeds the full AddDate as formatted by the current culture.
                trans.Comment = "This Amount For :" + item.AddDate.ToString();
                // This exact AddBy text is what ManageEmployeeTransaction matches when it deletes
                // the row for a cancellation.
                trans.AddBy = "Web VacationRequest";
                trans.MDT = DateTime.Now;


                // Both branches run the same duplicate check and insert, differing only in target
                // table and column list.
                if (isWebTransaction)
                {
                    //Add To WebTransaction  Module
                    var dblinkSerialCount = cnPayRoll.Query<int>("SELECT  Serial from dbo.WebTransactions  where WebLinkSerial=@requestId and TransactionDate=@TransactionDate and EmployeeCode=@EmployeeCode and  BandCode=@BandCode",
                    new { requestId = trans.WebLinkSerial, TransactionDate = trans.TransactionDate, trans.EmployeeCode, trans.BandCode }).Count();
                    // A duplicate with the same request, date, employee and band leaves the
                    // existing row as it is, so reruns add nothing.
                    if (dblinkSerialCount == 0)
                    {
                        // Unlike the normal table, this insert also sends SpecialCostCenter and
                        // CalculateNumber and a fixed LinkType literal.
                        var inssql = "INSERT INTO dbo.WebTransactions        (Serial,EmployeeCode,PYear,Period,Amount,BandCode,PayWay,LinkSerial,TransactionDate,Comment,AddBy,CalculateType,MDT,WebLinkSerial,SpecialCostCenter,CalculateNumber,LinkType) VALUES(@Serial,@EmployeeCode,@PYear,@Period,@Amount,@BandCode,@PayWay,@LinkSerial,@TransactionDate,@Comment,@AddBy,@CalculateType,@MDT,@WebLinkSerial,@SpecialCostCenter,@CalculateNumber,165)";
                        cnPayRoll.Execute(inssql, trans);
                    }
                }
                else
                {
                    //Add To Normal Transaction Module

                    var dblinkSerialCount = cnPayRoll.Query<int>("SELECT  Serial from dbo.Transactions where WebLinkSerial=@requestId and TransactionDate=@TransactionDate and EmployeeCode=@EmployeeCode and  BandCode=@BandCode",
                     new { requestId = trans.WebLinkSerial, TransactionDate = item.AddDate.Value.Date, trans.EmployeeCode, trans.BandCode }).Count();
                    // Same duplicate rule for the normal Transactions table, using AddDate's date
                    // as the transaction date.
                    if (dblinkSerialCount == 0)
                    {
                        var inssql = "INSERT INTO dbo.Transactions           (Serial,EmployeeCode,PYear,Period,Amount,BandCode,PayWay,LinkSerial,TransactionDate,Comment,AddBy,CalculateType,MDT,WebLinkSerial) VALUES(@Serial,@EmployeeCode,@PYear,@Period,@Amount,@BandCode,@PayWay,@LinkSerial,@TransactionDate,@Comment,@AddBy,@CalculateType,@MDT,@WebLinkSerial)";
                        cnPayRoll.Execute(inssql, trans);
                    }
                }
            }
        }
        //MainType==1 false Approved
        public void SyncOverTimeRequestWithPayRoll(string branchConnectionString, string payrollConnectionString, byte mainType, long overTimeRequestId)
        {
            // Syncs overtime requests when the branch does not require final approval. It reads
            // the WFOverTimeFinalRequired setting and returns for cancellations or when that
            // setting is true. Otherwise it expands each approved request into one record per day
            // and inserts each day into payroll OverTimeRequests, unless that employee already has
            // a row for that date.
            try
            {

                //Get OverTimeHaveFinal
                var queryForHaveFinalApproval = " Select ConfigValue from ConfigParameter where configkey='" + ConfigParametersKeys.WFOverTimeFinalRequired + "'";

                // The config value is stored as text. Convert.ToBoolean returns false for a
                // missing (null) value and throws on text that is not a boolean, which reaches the
                // caller.
                bool OverTimeHaveFinalApproval = Convert.ToBoolean(DapperDataLayer.Query<string>(branchConnectionString, queryForHaveFinalApproval).FirstOrDefault());

                // The setting is read before this check, so a cancellation still queries the
                // config, and a non-boolean value still throws, before returning.
                if (mainType == 1) //Cancel Request type
                {
                    return;
                }

                // When final approval is required, SyncOverTimeFinalRequestWithPayRoll does the
                // syncing instead; the two methods read the same key and act on opposite values.
                if (OverTimeHaveFinalApproval)
                    return;




                var createSql = new StringBuilder();

                // EmployeeId is aliased to EmployeeCode to match the payroll model.
                createSql.AppendLine(" SELECT OverTimeRequestId,RequestDateTo,EmployeeId as EmployeeCode,RecordAddBy, ");
                createSql.AppendLine(" RecordAddDate,DepartmentApproval,HRApproval,HRApprovalUserId,HRApprovalDate,HRApprovalComment,RequesStatus, ");
                createSql.AppendLine(" CancelRequestNumber,AddDateHijri,HRApprovalDateHijri,TrackCode,RequestReason,RequestDate,MinutesCount,RecordLastChangeBy");
                // TimeFrom and TimeTo are read into TimeSpanFrom and TimeSpanTo so the raw
                // TimeSpan values stay separate from the text form built in
                // CreateTransformedRequest.
                createSql.AppendLine(" ,PYear,Period,MainType,TimeFrom TimeSpanFrom,TimeTo TimeSpanTo,OvertimeTypeCode,MinutesCountAfterFactor,Cost ");
                createSql.AppendLine(" ,RecordChangeDate,Closed,RequestDateHijri");
                createSql.AppendLine(" FROM dbo.WF_OverTimeRequest  ");
                // NULL in Closed or CancelRequestNumber counts the same as 0; only new (MainType
                // 0), department-approved, unsynced rows are read.
                createSql.AppendLine("  where  DepartmentApproval=1 and MainType=0 and IsSynced=0 and  (Closed is null or Closed=0) and  (CancelRequestNumber is null or CancelRequestNumber=0)");
                if (overTimeRequestId > 0)
                {
                    createSql.AppendLine($" and OverTimeRequestId={overTimeRequestId} ");
                }

                // The full list is loaded before expansion so each source request can be turned
                // into several day records.
                var overTimeRequests = DapperDataLayer.Query<OverTimeRequestModel>(branchConnectionString, createSql.ToString()).ToList();
                if (overTimeRequests.Count == 0)
                {
                    return;
                }

                //Fill Convert  Request overTime For Multi Days
                var transformedRequests = TransformOverTimeRequests(overTimeRequests);

                // One payroll connection serves every day record, and no TransactionScope is used,
                // so each insert commits on its own.
                using (IDbConnection cnPayRoll = new SqlConnection(payrollConnectionString))
                {
                    // Day records from one source request follow each other in the list, in date
                    // order.
                    foreach (var item in transformedRequests)
                    {


                        // A day is skipped when payroll already holds any overtime row for that
                        // employee and date, whichever request created it.
                        var haveSerial = cnPayRoll.Query<int>("SELECT  Serial from dbo.OverTimeRequests where RequestDate=@RequestDate and EmployeeCode=@EmployeeCode", new { RequestDate = item.RequestDate, item.EmployeeCode }).Any();
                        if (!haveSerial)
                        {
                            // The maximum is read again for every day, so consecutive days get
                            // consecutive serials: with a maximum of 10, three new days get 11, 12
                            // and 13.
                            var maxSerial = cnPayRoll.Query<int>("SELECT  isnull(Max(Serial),0) from dbo.OverTimeRequests ").FirstOrDefault();
                            item.Serial = maxSerial + 1;
                            var script = new StringBuilder();

                            script.AppendLine(" INSERT INTO dbo.OverTimeRequests  (Serial,EmployeeCode,RequestDate,RequestDateHijri,RequestReason,MinutesCount, ");
                            script.AppendLine(" RequesStatus,TrackCode,RecordAddBy,RecordAddDate,RecordLastChangeBy,RecordChangeDate,AddDateHijri,Approved1,  ");
                            script.AppendLine(" TimeFrom,TimeTo,OvertimeTypeCode,MinutesCountAfterFactor,Cost,MDT) ");
                            script.AppendLine("VALUES");
                            script.AppendLine(" (@Serial,@EmployeeCode,@RequestDate,@RequestDateHijri,@RequestReason,@MinutesCount,@RequesStatus,@TrackCode, ");
                            script.Append("    @RecordAddBy,@RecordAddDate,@RecordLastChangeBy,@RecordChangeDate,@AddDateHijri,@Approved1, ");
                            script.Append("   @TimeFrom,@TimeTo,@OvertimeTypeCode,@MinutesCountAfterFactor,@Cost,@MDT)  ");

                            // Approved1 carries DepartmentApproval from the source request; the
                            // remaining columns come from the day record's properties by name.
                            cnPayRoll.Execute(script.ToString(), item);
                        }

                        // The branch row is flagged once per generated day, so for a three-day
                        // request the same update runs three times.
                        DapperDataLayer.Execute(branchConnectionString, $"update WF_OverTimeRequest set  IsSynced =1 where OverTimeRequestId={item.WebLinkSerial}");

                    }
                }

            }
            catch (Exception)
            {
                throw;
            }


        }
        /// <summary>
        /// Expands each request into one record per calendar day, from RequestDate through
        /// RequestDateTo inclusive. RequestDate on day 1 and RequestDateTo on day 3 give three
        /// records, for days 1, 2 and 3; a null RequestDateTo gives one.
        /// </summary>
        private List<OverTimeRequestModel> TransformOverTimeRequests(List<OverTimeRequestModel> requests)
        {
            var transformedRequests = new List<OverTimeRequestModel>();
            // The timestamp is taken once, so every generated record carries the same MDT.
            DateTime currentDate = DateTime.Now;

            foreach (var request in requests)
            {
                // A count of 0 or less makes the inner loop add nothing for that request.
                int daysCount = CalculateDaysCount(request.RequestDate, request.RequestDateTo);

                for (int dayOffset = 0; dayOffset < daysCount; dayOffset++)
                {
                    transformedRequests.Add(CreateTransformedRequest(request, dayOffset, currentDate));
                }
            }

            return transformedRequests;
        }

        /// <summary>
        /// Returns the number of calendar days to generate for one request, counting the start day.
        /// </summary>
        private int CalculateDaysCount(DateTime requestDate, DateTime? requestDateTo)
        {
            if (!requestDateTo.HasValue)
            {
                return 1;
            }

            // The int cast truncates TotalDays: an end 2.5 days after the start counts 2 + 1 = 3
            // days. An end one full day or more before the start gives 0 or less.
            return (int)(requestDateTo.Value - requestDate).TotalDays + 1;
        }

        /// <summary>
        /// Copies the shared fields and shifts only RequestDate by dayOffset. WebLinkSerial keeps
        /// the branch OverTimeRequestId, so every day maps back to the same branch row. Approved2
        /// is fixed at 0. RequestReason has single quotes replaced and becomes empty when null or
        /// empty.
        /// </summary>
        private OverTimeRequestModel CreateTransformedRequest(OverTimeRequestModel source, int dayOffset, DateTime currentDate)
        {
            return new OverTimeRequestModel
            {
                WebLinkSerial = (int)source.OverTimeRequestId,
                EmployeeCode = source.EmployeeCode,
                RequestDate = source.RequestDate.AddDays(dayOffset),
                MinutesCount = source.MinutesCount,
                RequesStatus = source.RequesStatus,
                RequestDateHijri = source.RequestDateHijri,
                Approved1 = source.DepartmentApproval,
                Approved2 = 0,
                Approved2Comment = source.HRApprovalComment,
                Approved2Date = source.HRApprovalDate,
                RecordChangeDate = source.RecordChangeDate,
                RecordAddDate = source.RecordAddDate,
                RecordAddBy = source.RecordAddBy,
                RecordLastChangeBy = source.RecordLastChangeBy,
                TrackCode = source.TrackCode,
                AddDateHijri = source.AddDateHijri,
                RequestReason = !string.IsNullOrEmpty(source.RequestReason) ? source.RequestReason.Replace("'", "`") : string.Empty,
                TimeFrom = FormatTimeSpan(source.TimeSpanFrom),
                TimeTo = FormatTimeSpan(source.TimeSpanTo),
                OvertimeTypeCode = source.OvertimeTypeCode,
                MinutesCountAfterFactor = source.MinutesCountAfterFactor,
                Cost = source.Cost,
                MDT = currentDate
            };
        }
        /// <summary>
        /// Turns an optional TimeSpan into the hh:mm text stored in payroll.
        /// </summary>
        private string FormatTimeSpan(TimeSpan? timeSpan)
        {
            if (!timeSpan.HasValue)
            {
                return string.Empty;
            }

            // Gives two-digit hours and minutes, so 1:05:30 becomes 01:05. The hh specifier holds
            // only the hours part, so 1.02:00:00 also gives 02:00.
            return timeSpan.Value.ToString(@"hh\:mm");
        }

        /// <summary>
        /// Syncs overtime requests whose final approval is recorded. It reads five settings and
        /// returns for cancellations or when final approval is not required. It then loads each
        /// finally approved, open, unsynced request with its newest final-signature row. Depending
        /// on OvertimeTypeCode and OvertimeEffectCode it writes vacation special balance rows,
        /// payroll transactions or both, and may add freed-day vacation requests.
        /// </summary>
        public void SyncOverTimeFinalRequestWithPayRoll(string branchConnectionString, string payrollConnectionString, byte mainType, long overTimeRequestId, bool isWebTransaction)
        {
            try
            {
                // All five settings are fetched in one round trip instead of one query per key.
                string[] configKeys = new[]
                {
                    ConfigParametersKeys.WFOverTimeFinalRequired,
                    ConfigParametersKeys.WFOverTimeNumberShiftHours,
                    ConfigParametersKeys.WFOvertimeRelatedIsToVacation,
                    ConfigParametersKeys.WFPlacementOvertimeFinalHoursToShifthours,
                    ConfigParametersKeys.WFOvertimeRelatedToVacationCode
                };

                // Keys missing from ConfigParameter simply produce no row and fall back to
                // defaults below.
                string sqlConfig = "SELECT ConfigKey, ConfigValue FROM ConfigParameter WHERE ConfigKey IN @keys";
                // Dapper expands the array bound to IN @keys into one parameter per key.
                var configResults = DapperDataLayer.Query<(string ConfigKey, string ConfigValue)>(
                    branchConnectionString,
                    sqlConfig,
                    new Dictionary<string, object> { { "keys", configKeys } }
                );

                // ToDictionary throws if ConfigParameter holds the same key twice. That exception
                // reaches the caller, and nothing is synced.
                var configDict = configResults.ToDictionary(x => x.ConfigKey, x => x.ConfigValue);

                // Missing keys fall back to false or 0. Present values go through bool.Parse,
                // double.Parse and int.Parse, which throw on text in another form, ending the call
                // before any request is read. OverTimeCalculateNumber is always 1.
                var overTimeConfigParameters = new OverTimeConfigParameters
                {
                    IsHaveFinalApproval = configDict.TryGetValue(ConfigParametersKeys.WFOverTimeFinalRequired, out var finalRequired) && bool.Parse(finalRequired),
                    OvertimeIsRelatedToVacation = configDict.TryGetValue(ConfigParametersKeys.WFOvertimeRelatedIsToVacation, out var relatedToVacation) && bool.Parse(relatedToVacation),
                    OverTimeNumberShiftHour = configDict.TryGetValue(ConfigParametersKeys.WFOverTimeNumberShiftHours, out var numberShiftHours) ? double.Parse(numberShiftHours) : 0,
                    OvertimeRelatedToVacationCode = configDict.TryGetValue(ConfigParametersKeys.WFOvertimeRelatedToVacationCode, out var relatedToVacationCode) ? int.Parse(relatedToVacationCode) : 0,
                    PlacementOvertimeFinalHoursToShifthour = configDict.TryGetValue(ConfigParametersKeys.WFPlacementOvertimeFinalHoursToShifthours, out var placementFinalHours) && bool.Parse(placementFinalHours),
                    OverTimeCalculateNumber = 1,
                    IsWebTransaction = isWebTransaction
                };

                // Returns only after the settings are parsed, so a malformed setting fails the
                // call even for cancellations.
                if (mainType == 1 || !overTimeConfigParameters.IsHaveFinalApproval)
                {
                    return;
                }

                // The select reads the final minutes, cost and vacation fields together with the
                // minute columns from the signature join.
                var sqlFinals = new StringBuilder();
                sqlFinals.Append("SELECT WF_OverTimeRequest.OverTimeRequestId,EmployeeId,RecordAddBy,RecordAddDate ");
                sqlFinals.Append(",DepartmentApproval,HRApproval,HRApprovalUserId,HRApprovalDate,HRApprovalComment,RequesStatus,CancelRequestNumber,AddDateHijri ");
                sqlFinals.Append(",HRApprovalDateHijri,TrackCode,RequestReason,RequestDate,FinalMinutes,RecordLastChangeBy,RecordChangeDate,Closed ");
                sqlFinals.Append(",RequestDateHijri,PYear,Period,MainType,TimeFrom,TimeTo,OvertimeTypeCode,FinalMinutesAfterFactor,FinalCost ");
                sqlFinals.Append(",RequestDateTo,isnull( WF_OverTimeRequestFinalSignature.ActualMinutes,0) ActualMinutes,isnull(WF_OverTimeRequestFinalSignature.ActualMinutesEvening,0) ActualMinutesEvening ");
                sqlFinals.Append(",isnull(WF_OverTimeRequestFinalSignature.ActualMinutesMorning,0) ActualMinutesMorning,CostCenter ");
                sqlFinals.Append(",OvertimeEffectCode,VacationDate,VacationCode,SecondVacationDate ");
                // The join keeps, per request, only the final-signature row with the highest
                // OverTimeRequestFinalSignatureId, so ActualMinutes and its morning and evening
                // parts come from the newest final signature. A request with no final-signature
                // row is left out.
                sqlFinals.Append("FROM dbo.WF_OverTimeRequest inner join WF_OverTimeRequestFinalSignature ");
                sqlFinals.Append("on WF_OverTimeRequest.OverTimeRequestId=WF_OverTimeRequestFinalSignature.OverTimeRequestId ");
                sqlFinals.Append("and WF_OverTimeRequestFinalSignature.OverTimeRequestFinalSignatureId ");
                sqlFinals.Append("in(select top 1 OverTimeRequestFinalSignatureId from WF_OverTimeRequestFinalSignature ");
                sqlFinals.Append("where OverTimeRequestId= WF_OverTimeRequest.OverTimeRequestId order by OverTimeRequestFinalSignatureId desc) ");
                // This filter requires FinalApproval=1 and does not check DepartmentApproval or
                // MainType. CancelRequestNumber must be NULL; 0 does not qualify here.
                sqlFinals.Append("where FinalApproval=1 and (Closed is null or Closed=0) and CancelRequestNumber is null and IsSynced=0");

                if (overTimeRequestId > 0)
                {
                    sqlFinals.AppendLine($" and WF_OverTimeRequest.OverTimeRequestId={overTimeRequestId} ");
                }

                // The loaded rows are the only input; no further branch request data is read
                // inside the loop except the overtime type lookups.
                var overTimeRequestFinals = DapperDataLayer.Query<OvertimeRequestFinalModel>(branchConnectionString, sqlFinals.ToString()).ToList();
                if (overTimeRequestFinals.Count == 0)
                {
                    return;
                }

                // Failures are kept here and thrown together after the loop.
                var failures = new List<Exception>();
                using (IDbConnection cnPayRoll = new SqlConnection(payrollConnectionString))
                {
                    // All requests share one payroll connection, and no TransactionScope is used,
                    // so each write commits immediately.
                    foreach (var item in overTimeRequestFinals)
                    {
                        // Each request has its own try block, so one failing request does not stop
                        // the others; the errors are passed on once all have run. A failed request
                        // is not marked synced and is picked up again on the next run.
                        try
                        {
                            // Fresh models per request, so values from one request never leak into
                            // the next.
                            var overTimeTransaction = new TransactionsModel();
                            var overTimeTransactionNight = new TransactionsModel();
                            var specialBalanceVac = new VacationSpecialBalance();

                            // Both serial bases are read once per request, before any insert for
                            // it. The helpers add 1, and the two-shift evening row adds 2, to get
                            // the new serials.
                            var maxSerialTrans = isWebTransaction ? cnPayRoll.Query<int>("SELECT  isnull(Max(Serial),0) from dbo.WebTransactions ").FirstOrDefault() : cnPayRoll.Query<int>("SELECT  isnull(Max(Serial),0) from dbo.Transactions ").FirstOrDefault();
                            // The special balance serial base is read even for paths that never
                            // write a balance.
                            var maxSerialVac = cnPayRoll.Query<int>("SELECT  isnull(Max(Serial),0) from dbo.VacationSpecialBalance ").FirstOrDefault();

                            // Type codes 1, 2, 3, 8, 9 and 10 share one path and code 11 has its
                            // own; any other code writes nothing, but the request is still
                            // flagged. OvertimeTypeCode.Value throws when null, and that is caught
                            // for this request.
                            if (new[] { 1, 2, 3, 8, 9, 10 }.Contains(item.OvertimeTypeCode.Value))
                            {
                                double overTimeTypeFactor = 0;
                                using (IDbConnection cnBranch = new SqlConnection(branchConnectionString))
                                {
                                    // BalanceFactor is read from the branch overtime type, with
                                    // null turned into 0.
                                    overTimeTypeFactor = cnBranch.Query<double>($"SELECT  isnull(BalanceFactor,0) from dbo.WF_OvertimeType where OvertimeTypeCode={item.OvertimeTypeCode.Value} ").FirstOrDefault();
                                }
                                // Effect code 1 puts the result into the vacation special balance
                                // only, with no transaction.
                                if (item.OvertimeEffectCode == 1)
                                {

                                    // With a positive factor the balance uses the factor-adjusted
                                    // final minutes; with factor 0 it keeps ActualMinutes from the
                                    // newest final signature.
                                    if (overTimeTypeFactor > 0)
                                    {
                                        // Add Result To Employee Balance
                                        item.ActualMinutes = item.FinalMinutesAfterFactor;
                                    }

                                    // Fill then add: the add step inserts only when no balance row
                                    // exists yet for this request.
                                    FillVacationSpecialBalance(specialBalanceVac, item, maxSerialVac, overTimeConfigParameters);
                                    AddVacationSpecialBalance(cnPayRoll, specialBalanceVac, item);
                                }

                                else if (item.OvertimeEffectCode == 2)
                                {
                                    //PutBalanceInMoneyLikeMissions                                    

                                    FillVacationSpecialBalance(specialBalanceVac, item, maxSerialVac, overTimeConfigParameters);
                                    // Effect code 2 writes the balance first, from the full
                                    // ActualMinutes, and then pays any minutes above one shift as
                                    // a transaction.
                                    AddVacationSpecialBalance(cnPayRoll, specialBalanceVac, item);

                                    //get Actual Minutes
                                    if (item.ActualMinutes == 0)
                                    {
                                        // Zero minutes stay zero, so nothing is left to pay below.
                                        item.ActualMinutes = 0;
                                    }
                                    else
                                    {
                                        // Subtracts one shift in minutes: 600 minutes with an
                                        // 8-hour shift leaves 600 - 480 = 120 minutes for the
                                        // transaction. A null ActualMinutes stays null, and the >
                                        // 0 check below is then false.
                                        item.ActualMinutes = item.ActualMinutes - (overTimeConfigParameters.OverTimeNumberShiftHour * 60);
                                    }


                                    // To Put Transaction if is more than 0
                                    if (item.ActualMinutes > 0)
                                    {
                                        // The transaction amount is the remaining minutes after
                                        // the shift deduction.
                                        FillTransactionProp(overTimeTransaction, item, maxSerialTrans, overTimeConfigParameters, branchConnectionString);
                                        AddTransaction(cnPayRoll, overTimeTransaction, item, overTimeConfigParameters.IsWebTransaction);
                                    }


                                }
                                else //PutMoneyOnly
                                {

                                    // Any other effect code pays all ActualMinutes as a
                                    // transaction and never touches the balance.
                                    FillTransactionProp(overTimeTransaction, item, maxSerialTrans, overTimeConfigParameters, branchConnectionString);
                                    AddTransaction(cnPayRoll, overTimeTransaction, item, isWebTransaction);

                                }
                            }
                            else if (item.OvertimeTypeCode == 11) //ساعات اضافية شفتين
                            {
                                // For the two-shift type, effect code 1 sends the factor-adjusted
                                // final minutes to the balance.
                                if (item.OvertimeEffectCode == 1)
                                {
                                    item.ActualMinutes = item.FinalMinutesAfterFactor;
                                    FillVacationSpecialBalance(specialBalanceVac, item, maxSerialVac, overTimeConfigParameters);
                                    AddVacationSpecialBalance(cnPayRoll, specialBalanceVac, item);
                                }
                                else
                                {
                                    // Otherwise the request is split into a morning transaction
                                    // under type 8 and an evening transaction under type 9. Each
                                    // type looks up its own band, so the duplicate check in
                                    // AddTransaction treats the two rows as distinct. The evening
                                    // row takes the serial after the morning one's. The item's
                                    // type is changed in place and stays 9 afterwards.
                                    item.OvertimeTypeCode = 8;
                                    // The morning part becomes the amount of the first
                                    // transaction.
                                    item.ActualMinutes = item.ActualMinutesMorning;
                                    FillTransactionProp(overTimeTransaction, item, maxSerialTrans, overTimeConfigParameters, branchConnectionString);
                                    AddTransaction(cnPayRoll, overTimeTransaction, item, isWebTransaction);

                                    item.OvertimeTypeCode = 9;
                                    item.ActualMinutes = item.ActualMinutesEvening;
                                    FillTransactionProp(overTimeTransactionNight, item, maxSerialTrans + 1, overTimeConfigParameters, branchConnectionString);
                                    AddTransaction(cnPayRoll, overTimeTransactionNight, item, isWebTransaction);
                                }
                            }

                            // Runs after any type path, unknown codes included, whenever the
                            // setting is on.
                            if (overTimeConfigParameters.OvertimeIsRelatedToVacation)
                            {
                                HandleVacationFromOverTimeRequest(cnPayRoll, item, payrollConnectionString);
                            }

                            // Reached only when every step above succeeded for this request.
                            DapperDataLayer.Execute(branchConnectionString, $"update WF_OverTimeRequest set  IsSynced =1 where OverTimeRequestId={item.OverTimeRequestId}");
                        }
                        catch (Exception ex)
                        {
                            failures.Add(ex);
                        }
                    }
                }
                // All failures surface together after every request has been tried.
                if (failures.Count > 0)
                {
                    throw new AggregateException(failures);
                }

            }
            catch (Exception)
            {
                throw;
            }


        }

        /// <summary>
        /// Creates up to two one-day vacation requests in payroll, for VacationDate and
        /// SecondVacationDate. Each is created only when its date is set and the employee has no
        /// payroll VacationRequest spanning exactly that single day. The existence checks use the
        /// shared payroll connection, while InsertVacationRequest opens its own.
        /// </summary>
        private void HandleVacationFromOverTimeRequest(IDbConnection db, OvertimeRequestFinalModel item, string payrollConnectionString)
        {



            // With VacationDate null, FromDate=NULL matches no row, so the count is 0 and the
            // HasValue check below is what prevents an insert.
            var haveVacationFrom = db.Query<int>("SELECT  Serial from dbo.VacationRequest where FromDate=@FromDate and ToDate=@ToDate and EmployeeCode=@EmployeeCode ", new { FromDate = item.VacationDate, ToDate = item.VacationDate, EmployeeCode = item.EmployeeId }).Count();
            // An existing single-day request for that employee and date blocks the insert,
            // whichever request created it.
            if (haveVacationFrom == 0)
            {
                if (item.VacationDate.HasValue)
                {//Freed Day From
                    var itemFirstVacation = new VacationRequestModel();
                    itemFirstVacation.Serial = item.OverTimeRequestId;
                    itemFirstVacation.EmployeeCode = item.EmployeeId;
                    itemFirstVacation.VacationCode = item.VacationCode;
                    itemFirstVacation.FromDate = item.VacationDate;
                    itemFirstVacation.ToDate = item.VacationDate;
                    itemFirstVacation.DaysCount = 1;
                    itemFirstVacation.MainType = 0;
                    itemFirstVacation.Status = 0;
                    itemFirstVacation.Approved1 = 1;
                    itemFirstVacation.Approved2 = 0;
                    itemFirstVacation.Canceled = false;
                    itemFirstVacation.UnitNumber = 0;
                    itemFirstVacation.Period = item.Period;
                    itemFirstVacation.PYear = item.PYear;
                    itemFirstVacation.AddDate = item.RecordAddDate.Date;
                    // Serial is the payroll VacationRequest maximum plus one, read just before the
                    // insert. The second day reads it again after the first insert: a maximum of
                    // 100 gives 101 for the first day and 102 for the second.
                    var maxSerial = db.Query<double>("SELECT  isnull(Max(Serial),0) from dbo.VacationRequest ").FirstOrDefault();
                    maxSerial++;
                    itemFirstVacation.Serial = maxSerial;
                    InsertVacationRequest(itemFirstVacation, payrollConnectionString);
                }


            }
            // Same single-day existence check for the second date, made after the first insert has
            // committed.
            var haveVacationSecond = db.Query<int>("SELECT  Serial from dbo.VacationRequest where FromDate=@FromDate and ToDate=@ToDate and EmployeeCode=@EmployeeCode ", new { FromDate = item.SecondVacationDate, ToDate = item.SecondVacationDate, EmployeeCode = item.EmployeeId }).Count();
            if (haveVacationSecond == 0)
            {
                if (item.SecondVacationDate.HasValue)
                {//Freed day to
                    var itemSecondVacation = new VacationRequestModel();
                    itemSecondVacation.Serial = item.OverTimeRequestId;
                    itemSecondVacation.EmployeeCode = item.EmployeeId;
                    itemSecondVacation.VacationCode = item.VacationCode;
                    itemSecondVacation.FromDate = item.SecondVacationDate;
                    itemSecondVacation.ToDate = item.SecondVacationDate;
                    itemSecondVacation.DaysCount = 1;
                    itemSecondVacation.MainType = 0;
                    itemSecondVacation.Status = 0;
                    itemSecondVacation.Approved1 = 1;
                    itemSecondVacation.Approved2 = 0;
                    itemSecondVacation.Canceled = false;
                    itemSecondVacation.UnitNumber = 0;
                    itemSecondVacation.Period = item.Period;
                    itemSecondVacation.PYear = item.PYear;
                    itemSecondVacation.AddDate = item.RecordAddDate.Date;
                    // Read again here, so this serial follows any serial just used for the first
                    // day.
                    var maxSerial = db.Query<double>("SELECT  isnull(Max(Serial),0) from dbo.VacationRequest ").FirstOrDefault();
                    maxSerial++;
                    itemSecondVacation.Serial = maxSerial;
                    InsertVacationRequest(itemSecondVacation, payrollConnectionString);
                }

            }



        }
        /// <summary>
        /// Writes an overtime transaction keyed by request, employee, request date and band. In web
        /// mode an existing row is updated only when its stored Amount is 0 and the new Amount is
        /// not, and a new row is inserted only for a non-zero Amount. In normal mode a row is
        /// inserted whenever no match exists, even with Amount 0.
        /// </summary>
        private void AddTransaction(IDbConnection db, TransactionsModel trans, OvertimeRequestFinalModel item, bool isWebTransaction)
        {
            int dblinkSerialCount = 0;
            if (isWebTransaction)
            {
                // Here the result is the first matching Serial, 0 when none, not a row count as in
                // the normal branch.
                dblinkSerialCount = db.Query<int>("SELECT  Serial from dbo.WebTransactions  where  WebLinkSerial=@requestId and TransactionDate=@TransactionDate and EmployeeCode=@EmployeeCode and  BandCode=@BandCode ",
                                                  new { requestId = trans.WebLinkSerial, TransactionDate = item.RequestDate, EmployeeCode = item.EmployeeId, trans.BandCode })
                    .FirstOrDefault();

                // A found serial means the row exists, so the web path looks at its stored amount
                // instead of inserting.
                if (dblinkSerialCount > 0)
                {
                    // Only a stored amount of 0 can be replaced; a row that already holds an
                    // amount is left untouched.
                    if (db.Query<int>("SELECT  Amount from dbo.WebTransactions  where  Serial=@Serial  ", new { Serial = dblinkSerialCount }).FirstOrDefault() == 0)
                    {
                        if (trans.Amount != 0)
                        {
                            //Update Request
                            var updateSql = "update  dbo.WebTransactions  set Amount=@Amount where Serial=@Serial";

                            // Serial is switched to the existing row's, so the update's @Serial
                            // targets it and only Amount changes.
                            trans.Serial = dblinkSerialCount;
                            db.Execute(updateSql, trans);
                        }
                    }
                }
                else
                {
                    // A zero amount writes no web row at all.
                    if (trans.Amount != 0)
                    {
                        //Add To WebTransaction  Module
                        var inssql = "INSERT INTO dbo.WebTransactions        (Serial,EmployeeCode,PYear,Period,Amount,BandCode,PayWay,LinkSerial,TransactionDate,Comment,AddBy,CalculateType,MDT,WebLinkSerial,SpecialCostCenter,CalculateNumber,LinkType) VALUES(@Serial,@EmployeeCode,@PYear,@Period,@Amount,@BandCode,@PayWay,@LinkSerial,@TransactionDate,@Comment,@AddBy,@CalculateType,@MDT,@WebLinkSerial,@SpecialCostCenter,@CalculateNumber,161)";
                        db.Execute(inssql, trans);
                    }


                }
            }
            else
            {
                // The normal path counts matches, and any match, whatever its amount, skips the
                // insert.
                dblinkSerialCount = db.Query<int>("SELECT  Serial from dbo.Transactions where WebLinkSerial=@requestId and TransactionDate=@TransactionDate and EmployeeCode=@EmployeeCode and  BandCode=@BandCode",
                                                                           new { requestId = trans.WebLinkSerial, TransactionDate = item.RequestDate, EmployeeCode = item.EmployeeId, trans.BandCode }).Count();

                // No amount check here, so a transaction with Amount 0 is still inserted.
                if (dblinkSerialCount == 0)
                {
                    //Add To Normal Transaction Module
                    var inssql = "INSERT INTO dbo.Transactions           (Serial,EmployeeCode,PYear,Period,Amount,BandCode,PayWay,LinkSerial,TransactionDate,Comment,AddBy,CalculateType,MDT,WebLinkSerial,SpecialCostCenter,CalculateNumber) VALUES(@Serial,@EmployeeCode,@PYear,@Period,@Amount,@BandCode,@PayWay,@LinkSerial,@TransactionDate,@Comment,@AddBy,@CalculateType,@MDT,@WebLinkSerial,@SpecialCostCenter,@CalculateNumber)";
                    db.Execute(inssql, trans);
                }
            }

        }

        /// <summary>
        /// BandCode comes from the branch overtime type for the item's current OvertimeTypeCode,
        /// which is why the two-shift path switches the code before each call. Amount is
        /// ActualMinutes, so the caller sets it first; .Value throws when it is null. Serial is
        /// maxSerialTrans + 1.
        /// </summary>
        private void FillTransactionProp(TransactionsModel trans, OvertimeRequestFinalModel item, int maxSerialTrans, OverTimeConfigParameters config, string branchConnectionString)
        {
            using (IDbConnection cnBranch = new SqlConnection(branchConnectionString))
            {
                // With no matching overtime type, FirstOrDefault gives band 0.
                trans.BandCode = cnBranch.Query<int>("SELECT  [BandCode] from dbo.WF_OvertimeType where [OvertimeTypeCode]=@OvertimeTypeCode", new { OvertimeTypeCode = item.OvertimeTypeCode }).FirstOrDefault();

            }
            // Two calls with the same base would produce the same serial, so the evening call
            // passes a base one higher.
            trans.Serial = maxSerialTrans + 1;
            trans.PYear = item.PYear;
            trans.Period = item.Period;
            trans.TransactionDate = item.RequestDate;
            trans.EmployeeCode = item.EmployeeId;
            // The amount written is a number of minutes, taken from the item as the caller left
            // it.
            trans.Amount = item.ActualMinutes.Value;
            trans.CalculateType = 13;
            trans.PayWay = 13;
            trans.LinkSerial = 0;
            // WebLinkSerial holds the branch request id and is part of the duplicate key in
            // AddTransaction.
            trans.WebLinkSerial = item.OverTimeRequestId;
            trans.Comment = "This Amount For :" + item.RequestDate.ToString();
            trans.AddBy = "Web OvertTimeRequest";
            trans.MDT = DateTime.Now;
            trans.SpecialCostCenter = item.CostCenter;
            trans.CalculateNumber = config.OverTimeCalculateNumber;

        }

        /// <summary>
        /// Balance is 1 by default. With PlacementOvertimeFinalHoursToShifthour on, it becomes
        /// hours divided by shift hours, rounded to two decimals: 600 minutes with 8-hour shifts
        /// gives 10 / 8 = 1.25. A shift-hours setting of 0 makes the double division give infinity,
        /// or NaN for 0 minutes.
        /// </summary>
        private void FillVacationSpecialBalance(VacationSpecialBalance specialBalanceVac, OvertimeRequestFinalModel item, int maxSerialVac, OverTimeConfigParameters config)
        {
            specialBalanceVac.Balance = 1;

            //check Tawqe3 Dwami
            if (config.PlacementOvertimeFinalHoursToShifthour)
            {
                // The explicit cast of the nullable ActualMinutes throws when it is null.
                var balance = ((double)item.ActualMinutes / 60) / config.OverTimeNumberShiftHour;
                specialBalanceVac.Balance = Math.Round(balance, 2);
            }


            // One above the base read earlier for this request.
            specialBalanceVac.Serial = maxSerialVac + 1;
            specialBalanceVac.EmployeeCode = item.EmployeeId;
            // VacationCollectCode 4 and WebRequestType 3 are fixed here, and
            // AddVacationSpecialBalance's duplicate check uses both.
            specialBalanceVac.VacationEffectCode = 2;
            specialBalanceVac.PYear = item.PYear;
            specialBalanceVac.Period = item.Period;
            specialBalanceVac.SpecialDate = item.RequestDate;
            specialBalanceVac.WebRequestId = item.OverTimeRequestId;
            specialBalanceVac.VacationCollectCode = 4;
            specialBalanceVac.Reason = "This Day Is Four Balance Over:" + item.RequestDate.ToString();
            specialBalanceVac.AddBy = "Web Request";
            specialBalanceVac.MDT = DateTime.Now;
            specialBalanceVac.WebRequestType = 3;
        }

        /// <summary>
        /// Inserts only when no balance row exists for the same web request id, collect code and
        /// request type. FillVacationSpecialBalance always sets those two codes, so each overtime
        /// request gets at most one balance row, whatever the path or the number of reruns.
        /// </summary>
        private static void AddVacationSpecialBalance(IDbConnection db, VacationSpecialBalance specialBalanceVac, OvertimeRequestFinalModel item)
        {
            //Check if Special Transaction is Duplicated
            var duplicateCount = db.Query<int>("SELECT  Serial from dbo.VacationSpecialBalance where WebRequestId=@requestId and VacationCollectCode=@vactionCollectcode and WebRequestType=@WebRequestType ", new { requestId = specialBalanceVac.WebRequestId, vactionCollectcode = specialBalanceVac.VacationCollectCode, WebRequestType = specialBalanceVac.WebRequestType }).Count();
            if (duplicateCount == 0)
            {
                // TType is a fixed literal in the statement; the other values come from
                // specialBalanceVac by name.
                var inssql = "INSERT INTO dbo.VacationSpecialBalance           (Serial,EmployeeCode,PYear,Period,Balance,VacationCollectCode,VacationEffectCode,SpecialDate,TType,Reason,AddBy,MDT,WebRequestType,WebRequestId) VALUES(@Serial,@EmployeeCode,@PYear,@Period,@Balance,@VacationCollectCode,@VacationEffectCode,@SpecialDate,24,@Reason,@AddBy,@MDT,@WebRequestType,@WebRequestId)";
                db.Execute(inssql, specialBalanceVac);
            }
        }

        /// <summary>
        /// The context is kept only so Dispose can release it.
        /// </summary>
        public SyncWithPayRollRepo(WorkflowContext context)
        {
            _context = context;
        }
        /// <summary>
        /// Calls the virtual overload with true; derived classes can override Dispose(bool) to
        /// release their own resources.
        /// </summary>
        public void Dispose()
        {
            //https://stackoverflow.com/a/151243/15122498
            //https://stackoverflow.com/q/538060/15122498
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only the managed context is released, and only on an explicit Dispose; after the first
        /// call _context is null, so later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            if (_context is null)
                return;

            // Disposing the context before clearing the field means a failing Dispose leaves the
            // field set.
            _context.Dispose();
            _context = null;
        }

        /// <summary>
        /// Routes a request type code to its sync method. Unknown codes do nothing, and any
        /// exception from a handler is passed on to the caller.
        /// </summary>
        public void SyncRequestWithPayRoll(int requestType, string connectionString, string payrollConnectionString, byte mainType, long requestId = 0)
        {

            try
            {

                // requestType selects the handler; mainType and requestId are passed on, and each
                // handler decides what to do with them.
                switch (requestType)
                {
                    // Budget requests need a positive requestId. mainType 0 applies the budget and
                    // mainType 1 restores it; any other combination does nothing.
                    case 66:
                        if (mainType == 0 && requestId > 0)
                            SaveBudgetRequest(requestId, connectionString, payrollConnectionString);
                        else if (mainType == 1 && requestId > 0)
                            CancelBudgetRequest(requestId, connectionString, payrollConnectionString);
                        break;
                    case 49:
                        // The master-request handlers below return at once for any mainType other
                        // than 0.
                        SaveBackToWorkRequest(connectionString, payrollConnectionString, mainType, requestId);
                        break;
                    case 65:
                        SaveSocialCareRequest(connectionString, payrollConnectionString, mainType, requestId);
                        break;
                    case 59:
                        SaveAssignmentRequest(connectionString, payrollConnectionString, mainType, requestId);
                        break;
                    case 25:
                        SaveTransferRequest(connectionString, payrollConnectionString, mainType, requestId);
                        break;
                    case 60:
                        SaveRenewContractRequest(connectionString, payrollConnectionString, mainType, requestId);
                        break;
                    case 2:
                        // The approval switch for permissions comes from AppConfiguration, not
                        // from the caller.
                        SyncPermissionRequestWithPayRoll(connectionString, payrollConnectionString, mainType, AppConfiguration.PermissionNeedApprove, requestId);
                        break;
                    case 11:
                        // requestId is passed on as the vacation unit number, and the
                        // web-transaction mode comes from AppConfiguration.
                        SyncVacationRequestWithPayRoll(connectionString, payrollConnectionString, mainType, requestId, AppConfiguration.IsWebTransaction);
                        break;
                    case (int)RequestTypes.OverTimeRequest:
                        // This handler returns without syncing when the branch requires final
                        // overtime approval.
                        SyncOverTimeRequestWithPayRoll(connectionString, payrollConnectionString, mainType, requestId);
                        break;
                    case 20:
                        // This handler syncs only when the branch requires final overtime
                        // approval, so the two overtime cases cover opposite settings.
                        SyncOverTimeFinalRequestWithPayRoll(connectionString, payrollConnectionString, mainType, requestId, AppConfiguration.IsWebTransaction);
                        break;
                    // Unknown request type codes fall through with no database access.
                    default:
                        break;
                }

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Handles approved, unsynced, uncancelled contract renewals, one TransactionScope per
        /// request. Each writes a ContractsRenewal row holding the employee's current payroll
        /// contract as old values and the request's contract as new values. It then updates
        /// Employees to the new contract, and flags the master request after the scope.
        /// </summary>
        private void SaveRenewContractRequest(string connectionString, string payrollConnectionString, byte mainType, long requestId)
        {
            //if exist syncwithPayroll=1

            if (mainType != 0)
                return;

            // When WF_TransferContractAfterDocumented is true, only documented renewals are read,
            // and the same flag is stored as DocumentationDone. A missing value converts to false.
            var isDocumentationRequired = Convert.ToBoolean(DapperDataLayer.Query<string>(connectionString, "Select ConfigValue from ConfigParameter  where ConfigKey ='WF_TransferContractAfterDocumented'").FirstOrDefault());
            var selectQuery = new StringBuilder();
            selectQuery.AppendLine(" SELECT WF_RenewContractRequests.MasterRequestCode,EmployeeCode,ContractCode, ");
            selectQuery.AppendLine(" ContractFromDate,ContractToDate ");
            selectQuery.AppendLine(" FROM dbo.WF_MasterRequests  ");
            selectQuery.AppendLine("  inner join WF_RenewContractRequests on WF_RenewContractRequests.MasterRequestCode=WF_MasterRequests.MasterRequestCode  ");
            // NULL in Canceled counts as not cancelled; the RequestTypeCode condition on the next
            // line keeps other request types out.
            selectQuery.AppendLine("  where  DepartmentApproval=1  and MainType=0 and WF_MasterRequests.IsSynced=0 and  (Canceled is null or Canceled=0)");
            selectQuery.AppendLine("  and CancelRequestNumber is null and WF_MasterRequests.RequestTypeCode=60 ");
            if (requestId > 0)
            {
                selectQuery.AppendLine($" and WF_MasterRequests.MasterRequestCode={requestId} ");

            }
            // The documentation condition is appended only when the setting is on, so with it off
            // undocumented renewals sync as well.
            if (isDocumentationRequired)
            {
                selectQuery.AppendLine(" and WF_RenewContractRequests.IsDocumented=1");
            }

            var renewReqs = DapperDataLayer.Query<RenewContractRequestModel>(connectionString, selectQuery.ToString()).ToList();
            if (renewReqs.Count == 0)
            {
                return;
            }

            foreach (var item in renewReqs)
            {
                int numberOfEffectedRow = 0;
                using (var scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    using (IDbConnection cn = new SqlConnection(payrollConnectionString))
                    {
                        //Fill Hajri date
                        if (item.ContractFromDate.HasValue)
                        {
                            // Hijri dates are filled only for dates that are set; a null date
                            // leaves its Hijri field as it was.
                            item.ContractFromDateHijri = DateUtilities.ConvertDateToHijri(item.ContractFromDate.GetValueOrDefault(), 0);
                        }
                        if (item.ContractToDate.HasValue)
                        {
                            item.ContractToDateHijri = DateUtilities.ConvertDateToHijri(item.ContractToDate.GetValueOrDefault(), 0);
                        }
                        item.MDT = DateTime.Now;

                        // When payroll has no Employees row for the code, contractData is null and
                        // the next line but one throws. That stops the loop and reaches the
                        // caller; requests handled before it stay committed and flagged.
                        var contractData = cn.Query<ContractDataModel>("SELECT EmployeeCode,ContractCode,ContractDate ContractFromDateOld,ContractExpireDate ContractToDateOld FROM dbo.Employees  where  EmployeeCode=@EmployeeCode  ", new { item.EmployeeCode }).FirstOrDefault();
                        // The renewal serial is the ContractsRenewal maximum plus one, read inside
                        // the scope.
                        var maxSerial = cn.Query<int>("SELECT  isnull(Max(Serial),0) from dbo.ContractsRenewal ").FirstOrDefault();
                        // contractData, not item, is the parameter object for the insert, so its
                        // old contract values come straight from payroll.
                        contractData.Serial = maxSerial + 1;
                        contractData.ContractCodeNew = item.ContractCode;
                        contractData.ContractDateNew = item.ContractFromDate;
                        contractData.ContractExpireDateNew = item.ContractToDate;
                        contractData.DocumentationDone = isDocumentationRequired;
                        contractData.MDT = item.MDT;
                        var script = new StringBuilder();
                        script.AppendLine("INSERT INTO dbo.ContractsRenewal");
                        script.AppendLine("    (Serial, EmployeeCode, ContractCodeOld, ContractDateOld, ContractExpireDateOld,");
                        script.AppendLine("     ContractCodeNew, ContractDateNew, ContractExpireDateNew,MDT,DocumentationDone)");
                        script.AppendLine("VALUES");
                        // @ContractCode binds to contractData.ContractCode read from Employees,
                        // the old code; the new code goes in ContractCodeNew.
                        script.AppendLine("    (@Serial, @EmployeeCode, @ContractCode, @ContractFromDateOld, @ContractToDateOld,");
                        script.Append("     @ContractCodeNew, @ContractDateNew, @ContractExpireDateNew,@MDT,@DocumentationDone)");
                        numberOfEffectedRow = cn.Execute(script.ToString(), contractData);


                        var script1 = new StringBuilder();
                        script1.AppendLine("UPDATE dbo.Employees");
                        script1.AppendLine("SET ContractCode = @ContractCode,");
                        script1.AppendLine("    ContractDate = @ContractDate,");
                        script1.AppendLine("    ContractExpireDate = @ContractExpireDate,");
                        script1.AppendLine("    ContractDateHijri = @ContractDateHijri,");
                        script1.AppendLine("    ContractExpireDateHijri = @ContractExpireDateHijri,");
                        script1.AppendLine("    MDT = @MDT");
                        script1.AppendLine("WHERE EmployeeCode = @EmployeeCode");
                        // Uses the request's values, so Employees now shows the new contract dates
                        // and their Hijri forms.
                        cn.Execute(script1.ToString(), new { item.EmployeeCode, item.ContractCode, ContractDate = item.ContractFromDate, ContractExpireDate = item.ContractToDate, ContractDateHijri = item.ContractFromDateHijri, ContractExpireDateHijri = item.ContractToDateHijri, MDT = item.MDT });



                    }
                    // Only the ContractsRenewal insert count is checked; continue leaves the scope
                    // uncompleted, which rolls back the Employees update too.
                    if (numberOfEffectedRow == 0)
                    {
                        continue;
                    }
                    scope.Complete();
                }
                // Runs after the scope commits, on the branch database.
                UpdateMasterRequestIsSync(connectionString, item.MasterRequestCode);

            }
        }

        /// <summary>
        /// Writes a Promotions row with the old and new organisational values and updates the
        /// employee's codes in Employees. Both are skipped when payroll already has a promotion for
        /// the employee on the request date.
        /// </summary>
        private void SaveTransferRequest(string connectionString, string payrollConnectionString, byte mainType, long requestId)
        {
            //if exist syncwithPayroll=1

            if (mainType != 0)
                return;

            var sqlQuery = new StringBuilder();
            sqlQuery.AppendLine(" SELECT WF_TransferRequest.MasterRequestCode , ");
            sqlQuery.AppendLine(" EmployeeCode,RequestDate ,RequestDateHijri ,");
            sqlQuery.AppendLine(" NewPositionCode ,NewSectionCode ,NewDivisionCode , ");
            sqlQuery.AppendLine(" NewDepartmentCode ,NewCostCenter ,NewLevelCode ,  ");
            sqlQuery.AppendLine(" NewGeneralTypeCode ,OldPositionCode ,OldSectionCode  , ");
            sqlQuery.AppendLine(" OldDivisionCode ,OldDepartmentCode  ,WF_TransferRequest.CostCenter, ");
            sqlQuery.AppendLine(" OldLevelCode ,OldGeneralTypeCode ,NewLocationCode,OldLocationCode , ");
            sqlQuery.AppendLine("  TransferType  ");
            sqlQuery.AppendLine(" FROM dbo.WF_MasterRequests  ");
            sqlQuery.AppendLine("  inner join WF_TransferRequest on WF_TransferRequest.MasterRequestCode=WF_MasterRequests.MasterRequestCode ");
            // Only department-approved, new, unsynced, uncancelled transfer requests are read;
            // NULL in Canceled counts as not cancelled.
            sqlQuery.AppendLine("  where  DepartmentApproval=1  and MainType=0  and WF_MasterRequests.IsSynced=0 and  (Canceled is null or Canceled=0)");
            sqlQuery.AppendLine("  and CancelRequestNumber is null and WF_MasterRequests.RequestTypeCode=25 ");
            if (requestId > 0)
            {
                sqlQuery.AppendLine($" and WF_MasterRequests.MasterRequestCode={requestId} ");

            }

            var transferReqs = DapperDataLayer.Query<TransferRequestModel>(connectionString, sqlQuery.ToString()).ToList();
            if (transferReqs.Count == 0)
            {
                return;
            }


            foreach (var item in transferReqs)
            {
                int numberOfEffectedRow = 0;
                using (var scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    using (IDbConnection cn = new SqlConnection(payrollConnectionString))
                    {


                        // The duplicate key is employee plus promotion date, compared with the
                        // request date.
                        var countPromotionItem = cn.Query<int>(" SELECT  EmployeeCode from dbo.Promotions where [EmployeeCode]=@EmployeeCode and PromotionDate=@PromotionDate ", new { item.EmployeeCode, PromotionDate = item.RequestDate }).Count();
                        if (countPromotionItem == 0)
                        {
                            // Next serial is the Promotions maximum plus one, and it is written
                            // into the SQL text as a number.
                            var nextSerial = cn.Query<int>("SELECT  isnull(max(Serial),0) from dbo.Promotions ").FirstOrDefault() + 1;


                            var sqlCreatePromotion = new StringBuilder();
                            sqlCreatePromotion.AppendLine("  INSERT INTO dbo.Promotions  (Serial,EmployeeCode,PromotionDate,OldSection,OldPosition,NewSection,NewPosition,");
                            sqlCreatePromotion.AppendLine("  Closed,PromotionDateHijri,MDT,OldCostCenter,OldGeneralTypeCode,NewCostCenter,NewGeneralTypeCode,");
                            sqlCreatePromotion.AppendLine("  NewLocation,OldLocation,NewLevel,OldLevel,PromotionReasonCode )  ");
                            // WF_TransferRequest.CostCenter goes in as the old cost center,
                            // TransferType as PromotionReasonCode, Closed as 0, and MDT comes from
                            // GETDATE.
                            sqlCreatePromotion.AppendLine($" VALUES({nextSerial},@EmployeeCode,@RequestDate,@OldSectionCode,@OldPositionCode,@NewSectionCode,@NewPositionCode");
                            sqlCreatePromotion.AppendLine(" , 0,@RequestDateHijri,GETDATE(),@CostCenter,@OldGeneralTypeCode,@NewCostCenter,@NewGeneralTypeCode ,        ");
                            sqlCreatePromotion.AppendLine(" @NewLocationCode,@OldLocationCode,@NewLevelCode,@OldLevelCode,@TransferType )");
                            numberOfEffectedRow = cn.Execute(sqlCreatePromotion.ToString(), item);


                            var sqlUpdateEmp = new StringBuilder();
                            sqlUpdateEmp.AppendLine("  Update Employees set   DivisionCode=@NewDivisionCode,DepartmentCode=@NewDepartmentCode,SectionCode=@NewSectionCode, ");
                            sqlUpdateEmp.AppendLine("  PositionCode=@NewPositionCode,MDT=GETDATE(),CostCenter=@NewCostCenter,GeneralTypeCode=@NewGeneralTypeCode,");
                            sqlUpdateEmp.AppendLine("  LocationCode=@NewLocationCode,LevelCode=@NewLevelCode where EmployeeCode=@EmployeeCode");
                            // The employee row is moved to every new code in the same transaction
                            // as the promotion insert.
                            cn.Execute(sqlUpdateEmp.ToString(), item);
                        }
                    }
                    // When a promotion already existed nothing was written, so the scope is not
                    // completed and the master request is not flagged; such a request is read
                    // again on later runs.
                    if (numberOfEffectedRow == 0)
                    {
                        continue;
                    }
                    scope.Complete();
                }
                UpdateMasterRequestIsSync(connectionString, item.MasterRequestCode);

            }
        }

        /// <summary>
        /// Writes one EmployeesSubContracts row per approved assignment request, unless the
        /// employee already has a subcontract with the same start and end dates, and flags the
        /// master request only after an insert.
        /// </summary>
        private void SaveAssignmentRequest(string connectionString, string payrollConnectionString, byte mainType, long requestId)
        {
            //if exist syncwithPayroll=1

            if (mainType != 0)
                return;

            var selectQuery = new StringBuilder();
            selectQuery.AppendLine(" SELECT WF_AssignmentRequests.MasterRequestCode,EmployeeCode,WF_AssignmentRequests.Notes,ContractStartDate ");
            selectQuery.AppendLine(" ,ContractEndDate,SubContractCode,CurrencyCode,SalaryPayWayCode,BandCode,Amount,SectionCode,CostCenter ");
            selectQuery.AppendLine(" ,ProjectCode,PositionCode,WF_MasterRequests.CreationDate ");
            selectQuery.AppendLine(" FROM dbo.WF_MasterRequests  ");
            selectQuery.AppendLine("  inner join WF_AssignmentRequests on WF_AssignmentRequests.MasterRequestCode=WF_MasterRequests.MasterRequestCode ");
            selectQuery.AppendLine("  where  DepartmentApproval=1  and MainType=0 and WF_MasterRequests.IsSynced=0 and  (Canceled is null or Canceled=0)");
            selectQuery.AppendLine("  and CancelRequestNumber is null and WF_MasterRequests.RequestTypeCode=59 ");
            if (requestId > 0)
            {
                selectQuery.AppendLine($" and WF_MasterRequests.MasterRequestCode={requestId} ");

            }

            var assignmentReqs = DapperDataLayer.Query<AssignmentRequestModel>(connectionString, selectQuery.ToString()).ToList();
            if (assignmentReqs.Count == 0)
            {
                return;
            }


            foreach (var item in assignmentReqs)
            {
                int numberOfEffectedRow = 0;
                using (var scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    using (IDbConnection cn = new SqlConnection(payrollConnectionString))
                    {
                        // The duplicate key is employee plus exact start and end dates; a changed
                        // end date counts as a new subcontract.
                        var countSubContractItem = cn.Query<int>(" SELECT  Serial from dbo.EmployeesSubContracts where [EmployeeCode]=@EmployeeCode and SubContractDate=@ContractStartDate and SubContractExpireDate =@ContractEndDate ", new { item.EmployeeCode, item.ContractStartDate, item.ContractEndDate }).Count();
                        if (countSubContractItem == 0)
                        {
                            // Serial is the EmployeesSubContracts maximum plus one, written into
                            // the text.
                            var nextSerial = cn.Query<int>("SELECT  isnull(max(Serial),0) from dbo.EmployeesSubContracts ").FirstOrDefault() + 1;
                            item.MDT = DateTime.Now;


                            var sqlCreateSubContract = new StringBuilder();
                            sqlCreateSubContract.AppendLine(" INSERT INTO dbo.EmployeesSubContracts  (Serial,EmployeeCode ,SubContractCode,SubContractDate,SubContractExpireDate ");
                            sqlCreateSubContract.AppendLine("  ,AssignmentTitle,RecordAddBy,RecordAddDate,MDT,BandCode,CurrencyCode,SalaryPayWayCode");
                            sqlCreateSubContract.AppendLine(" ,Amount,SectionCode,CostCenter,Closed,SubContractPositionCode )  ");
                            sqlCreateSubContract.AppendLine($" VALUES({nextSerial},@EmployeeCode,@SubContractCode,@ContractStartDate,@ContractEndDate");
                            // Notes goes in as AssignmentTitle, RecordAddBy is a fixed text,
                            // RecordAddDate is the master request's CreationDate, and Closed is 0.
                            sqlCreateSubContract.AppendLine(" ,@Notes,'WEB Request',@CreationDate,@MDT,@BandCode,@CurrencyCode,@SalaryPayWayCode");
                            sqlCreateSubContract.AppendLine("  ,@Amount,@SectionCode,@CostCenter,0,@PositionCode) ");
                            numberOfEffectedRow = cn.Execute(sqlCreateSubContract.ToString(), item);


                        }
                    }
                    // A skipped duplicate leaves the master request unsynced, so it is read again
                    // on later runs.
                    if (numberOfEffectedRow == 0)
                    {
                        continue;
                    }
                    scope.Complete();
                }
                UpdateMasterRequestIsSync(connectionString, item.MasterRequestCode);

            }
        }

        /// <summary>
        /// Turns each approved social care request into a payroll loan request with
        /// InstallmentTypeCode 2, skipping employees who already have such a loan on the request
        /// date. The loan amount is the employee's share of the cost.
        /// </summary>
        private void SaveSocialCareRequest(string connectionString, string payrollConnectionString, byte mainType, long requestId)
        {
            //if exist syncwithPayroll=1

            if (mainType != 0)
                return;

            var selectQuery = new StringBuilder();
            selectQuery.AppendLine(" SELECT WF_SocialCareRequest.MasterRequestCode,WF_MasterRequests.EmployeeCode,LoanInstallments as  NumberOfInstallments");
            // Cost 1000 at EmployeePercentage 25 gives a loan of 1000 * 25 / 100 = 250.
            selectQuery.AppendLine(" ,(Cost*EmployeePercentage/100) LoanAmount,RequestDate,RequestDateHijri,WF_MasterRequests.CreationDate");
            selectQuery.AppendLine(" , TrackCode,Notes RequestReason,BandCode LoanBandCode,CalculateNumber,WF_SocialCareRequest.[SocialCareTypeCode],Employees.LevelCode");
            selectQuery.AppendLine(" FROM dbo.WF_MasterRequests inner join WF_SocialCareRequest  ");
            selectQuery.AppendLine(" on WF_SocialCareRequest.MasterRequestCode=WF_MasterRequests.MasterRequestCode");
            selectQuery.AppendLine(" inner join WF_SocialCareTypes on WF_SocialCareTypes.SocialCareTypeCode=WF_SocialCareRequest.SocialCareTypeCode");
            // The inner joins drop requests whose social care type or employee has no branch row.
            selectQuery.AppendLine(" inner join Employees on WF_MasterRequests.EmployeeCode=Employees.EmployeeCode  ");
            selectQuery.AppendLine("  where  DepartmentApproval=1  and MainType=0 and WF_MasterRequests.IsSynced=0 and  (Canceled is null or Canceled=0)");
            selectQuery.AppendLine("  and CancelRequestNumber is null and WF_MasterRequests.RequestTypeCode=65 ");
            if (requestId > 0)
            {
                selectQuery.AppendLine($" and WF_MasterRequests.MasterRequestCode={requestId} ");

            }

            var socialCareRequestModels = DapperDataLayer.Query<SocialCareRequestModel>(connectionString, selectQuery.ToString()).ToList();
            if (socialCareRequestModels.Count == 0)
            {
                return;
            }


            // RequestStatusCode is fixed at 2, WebLinkSerial holds the master request code, and
            // the band and calculate number come from the social care type.
            var loanRequestModels = socialCareRequestModels.Select(s => new LoanRequestModel()
            {
                EmployeeCode = s.EmployeeCode,
                RequestDate = s.RequestDate,
                TrackCode = s.TrackCode,
                RequestStatusCode = 2,
                RequestDateHijri = s.RequestDateHijri,
                LoanAmount = s.LoanAmount,
                NumberOfInstallments = s.NumberOfInstallments,
                RecordChangeDate = s.CreationDate,
                RecordAddDate = s.RequestDate,
                RequestReason = s.RequestReason,
                WebLinkSerial = s.MasterRequestCode,
                BandCode = s.LoanBandCode,
                CalculateNumber = s.CalculateNumber,
                SocialCareTypeCode = s.SocialCareTypeCode,  //،الرعاية الإجتماعية
                LevelCode = (int)s.LevelCode
            }).ToList();
            foreach (var item in loanRequestModels)
            {
                int numberOfEffectedRow = 0;
                using (var scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    using (IDbConnection cn = new SqlConnection(payrollConnectionString))
                    {
                        // The duplicate check matches employee, request date and installment type
                        // 2 only, not the amount.
                        var countLoanRequests = cn.Query<int>("SELECT  Serial from dbo.LoansRequests where EmployeeCode=@EmployeeCode and RequestDate=@RequestDate and InstallmentTypeCode=2", new { item.EmployeeCode, item.RequestDate }).Count();
                        if (countLoanRequests == 0)
                        {
                            // The amount is rounded to three decimals, so 250.12345 becomes
                            // 250.123.
                            item.LoanAmount = Math.Round(Convert.ToDouble(item.LoanAmount), 3);
                            var maxSerial = cn.Query<int>("SELECT  isnull(Max(Serial),0) from dbo.LoansRequests ").FirstOrDefault();
                            item.Serial = maxSerial + 1;
                            var script = new StringBuilder();

                            script.AppendLine(" INSERT INTO dbo.LoansRequests  (Serial,EmployeeCode,RequestDate,RequestDateHijri,RequestReason ");
                            script.AppendLine(" ,LoanAmount,NumberOfInstallments,RequestStatusCode,StepNumber,TrackCode,RecordAddBy,RecordAddDate,RecordLastChangeBy");
                            script.AppendLine(" ,RecordChangeDate,InstallmentLinkSerial,WebLinkSerial,MDT,BandCode,CalculateNumber,InstallmentTypeCode)  ");
                            script.AppendLine(" VALUES(@Serial,@EmployeeCode,@RequestDate,@RequestDateHijri,@RequestReason,@LoanAmount,");
                            script.AppendLine(" @NumberOfInstallments,@RequestStatusCode,@StepNumber,@TrackCode,@RecordAddBy,@RecordAddDate,");
                            // InstallmentLinkSerial is 0, MDT comes from GETDATE, and fields the
                            // mapping does not set, such as StepNumber, are sent with the model's
                            // values.
                            script.AppendLine("  @RecordLastChangeBy,@RecordChangeDate,0,@WebLinkSerial,GETDATE(),@BandCode,@CalculateNumber,2) ");
                            numberOfEffectedRow = cn.Execute(script.ToString(), item);
                        }

                    }
                    if (numberOfEffectedRow == 0)
                    {
                        continue;
                    }
                    scope.Complete();
                }
                // WebLinkSerial holds the master request code; GetValueOrDefault gives 0 when it
                // is null.
                UpdateMasterRequestIsSync(connectionString, item.WebLinkSerial.GetValueOrDefault());

            }
        }

        /// <summary>
        /// Marks one master request as synced in the branch; the code is written into the SQL text
        /// as a number.
        /// </summary>
        private static void UpdateMasterRequestIsSync(string connectionString, int masterRequestCode)
        {
            DapperDataLayer.Execute(connectionString, $"update  WF_MasterRequests set  IsSynced =1 where   MasterRequestCode={masterRequestCode}");
        }
        /// <summary>
        /// Reactivates the employee in payroll. It sets the HR status to 1 and clears resignation
        /// data in Employees, resets LastStartDate and the temporary resignation fields in
        /// EmployeesExtend, and records the change in ChangeHRStatus. There is no duplicate check;
        /// the scope completes only when the ChangeHRStatus insert reports a row.
        /// </summary>
        private void SaveBackToWorkRequest(string connectionString, string payrollConnectionString, byte mainType, long requestId)
        {
            //if exist syncwithPayroll=1

            if (mainType != 0)
                return;

            var selectQuery = new StringBuilder();
            selectQuery.AppendLine(" SELECT WF_BackToWorkRequest.MasterRequestCode,EmployeeCode,BackToWorkDate ");
            selectQuery.AppendLine(" ,BackToWorkDateHijri,Notes,CreationDate");
            selectQuery.AppendLine(" FROM dbo.WF_MasterRequests inner join WF_BackToWorkRequest  ");
            selectQuery.AppendLine(" on WF_BackToWorkRequest.MasterRequestCode=WF_MasterRequests.MasterRequestCode");
            selectQuery.AppendLine("  where  DepartmentApproval=1  and MainType=0 and WF_MasterRequests.IsSynced=0 and  (Canceled is null or Canceled=0)");
            selectQuery.AppendLine("  and CancelRequestNumber is null and WF_MasterRequests.RequestTypeCode=49 ");
            if (requestId > 0)
            {
                selectQuery.AppendLine($" and WF_MasterRequests.MasterRequestCode={requestId} ");
            }
            var backToWorkReqs = DapperDataLayer.Query<BackToWorkRequestModel>(connectionString, selectQuery.ToString()).ToList();
            if (backToWorkReqs.Count == 0)
            {
                return;
            }

            foreach (var item in backToWorkReqs)
            {
                int numberOfEffectedRow = 0;
                using (var scope = new TransactionScope(TransactionScopeOption.Required))
                {
                    using (IDbConnection cn = new SqlConnection(payrollConnectionString))
                    {

                        //Update Emp table
                        var updateSetHrStatus = new StringBuilder();
                        // Resignation code and date are overwritten with fixed values for this
                        // employee.
                        updateSetHrStatus.AppendLine("update  Employees set  HRStatusCode =1,ResignationCode=0,ResignationDate='2112-12-12' ");
                        updateSetHrStatus.AppendLine("where   EmployeeCode=@EmployeeCode");
                        cn.Execute(updateSetHrStatus.ToString(), new { item.EmployeeCode });

                        var updateEmployeeExtend = new StringBuilder();
                        // EmployeesExtend is matched on EmployeeExtendCode equal to the employee
                        // code.
                        updateEmployeeExtend.AppendLine(" update  EmployeesExtend set  LastStartDate=@BackToWorkDate,TempResignationDateUse = 0, ");
                        updateEmployeeExtend.AppendLine(" TempResignationDate = NULL,TempResignationDateHijri = NULL");
                        updateEmployeeExtend.AppendLine(" where   EmployeeExtendCode=@EmployeeCode");
                        cn.Execute(updateEmployeeExtend.ToString(), new { item.BackToWorkDate, item.EmployeeCode });
                        // Add To ChangeHstatus Table
                        var insertChangeHRStatus = new StringBuilder();
                        // Records the move from old status 2 to new status 1, with the master
                        // request code as ResignationRequestNumber.
                        insertChangeHRStatus.AppendLine(" insert into   ChangeHRStatus (EmployeeCode ,NewStatus,EffectDate,EffectDateHijri,MyComment");
                        insertChangeHRStatus.AppendLine(" ,RecordAddBy,RecordAddDate,ResignationRequestNumber,MDT,OldStatus ) ");
                        insertChangeHRStatus.AppendLine(" values (@EmployeeCode,1,@BackToWorkDate,@BackToWorkDateHijri,@Notes,'WEB Request',@CreationDate");
                        insertChangeHRStatus.AppendLine(" ,@MasterRequestCode,GETDATE(),2  )");
                        numberOfEffectedRow = cn.Execute(insertChangeHRStatus.ToString(), item);
                    }

                    // Only the ChangeHRStatus insert count decides; when it is 0 the two updates
                    // above roll back with it.
                    if (numberOfEffectedRow == 0)
                    {
                        continue;
                    }
                    scope.Complete();
                }
                UpdateMasterRequestIsSync(connectionString, item.MasterRequestCode);

            }
        }


        /// <summary>
        /// dbo.BudgetAll OR dbo.BudgetHistory
        /// </summary>
        /// <param name="requestId"></param>
        private void SaveBudgetRequest(long requestId, string connectionString, string payrollConnectionString)
        {
            // Applies a manpower budget request. For each detail row, keyed by the header's year,
            // period and section plus the detail's position, it inserts into BudgetAll when no row
            // exists. Otherwise it copies the current BudgetAll row into BudgetHistory and then
            // overwrites its Budget. Each statement opens its own connection, no transaction scope
            // surrounds them, and the request is not flagged synced here.
            var BudgetRequest = DapperDataLayer.Query<WF_ManpowerBudgetRequest>(connectionString, $"Select * from [WF_ManpowerBudgetRequest]  where [MasterRequestCode] ={requestId} ").FirstOrDefault();
            var BudgetRequestDetails = DapperDataLayer.Query<WF_ManpowerBudgetRequestDetails>(connectionString, $"Select * from [WF_ManpowerBudgetRequestDetails]  where [MasterRequestCode] ={requestId} ").ToList();


            foreach (var item in BudgetRequestDetails)
            {
                // The dictionary holds only the key columns for the count query; budgetParams
                // below adds the new Budget.
                var budgetKeys = new Dictionary<string, object> { { "PYear", BudgetRequest.PYear }, { "Period", BudgetRequest.Period }, { "SectionCode", BudgetRequest.SectionCode }, { "PositionCode", item.PositionCode } };
                var budgetParams = new { BudgetRequest.PYear, BudgetRequest.Period, BudgetRequest.SectionCode, item.PositionCode, item.Budget };
                // count(*) always returns one row, so FirstOrDefault yields the count and 0 means
                // a new key.
                var budgetRequestInDB = DapperDataLayer.Query<int>(payrollConnectionString, "Select count(*) from [BudgetAll]  where [PYear] =@PYear and [Period]=@Period and [SectionCode]=@SectionCode and [PositionCode]=@PositionCode", budgetKeys).FirstOrDefault();
                //1)add new row in dbo.BudgetAll
                if (budgetRequestInDB == 0)
                {
                    var insertBudgetQuery = new StringBuilder();
                    insertBudgetQuery.AppendLine("INSERT INTO [dbo].[BudgetAll]  ([PYear] ,[Period] ,[SectionCode],[PositionCode],[Budget],[MDT])");
                    insertBudgetQuery.AppendLine(" VALUES (@PYear,@Period,@SectionCode,@PositionCode,@Budget ,GETDATE())");
                    using (IDbConnection cn = new SqlConnection(payrollConnectionString))
                    {
                        cn.Execute(insertBudgetQuery.ToString(), budgetParams);
                    }
                }
                else
                {
                    //2)unsert OldDatain dbo.BudgetHistory
                    var archiveBudgetQuery = new StringBuilder();
                    // The old value is archived before the update, which is what lets
                    // CancelBudgetRequest restore it from the newest history row.
                    archiveBudgetQuery.AppendLine("INSERT INTO [dbo].[BudgetHistory]  ([PYear] ,[Period] ,[SectionCode],[PositionCode],[Budget],[MDT])");
                    archiveBudgetQuery.AppendLine(" SELECT [PYear] ,[Period] ,[SectionCode],[PositionCode],[Budget],GETDATE() FROM BudgetAll");
                    archiveBudgetQuery.AppendLine(" where BudgetAll.[PYear] =@PYear and BudgetAll.[Period]=@Period and BudgetAll.[SectionCode]=@SectionCode and BudgetAll.[PositionCode]=@PositionCode ");
                    using (IDbConnection cn = new SqlConnection(payrollConnectionString))
                    {
                        cn.Execute(archiveBudgetQuery.ToString(), budgetParams);
                    }

                    //3) Update dbo.BudgetAll
                    var updateBudgetQuery = new StringBuilder();
                    // Only Budget and MDT change; the key columns stay as they are.
                    updateBudgetQuery.AppendLine("UPDATE [dbo].[BudgetAll] SET ");
                    updateBudgetQuery.AppendLine(" [Budget]=@Budget");
                    updateBudgetQuery.AppendLine(" ,[MDT]= GETDATE()");
                    updateBudgetQuery.AppendLine(" where [PYear] =@PYear and [Period]=@Period and [SectionCode]=@SectionCode and [PositionCode]=@PositionCode ");
                    using (IDbConnection cn = new SqlConnection(payrollConnectionString))
                    {
                        cn.Execute(updateBudgetQuery.ToString(), budgetParams);
                    }
                }
            }
        }

        /// <summary>
        /// Reverses a budget request. It reads the cancel master request and follows its
        /// CancelRequestNumber to the original request's header and details. For each detail it
        /// deletes the BudgetAll row when BudgetHistory has no row for that key; otherwise it sets
        /// BudgetAll back to the newest history budget. History rows are left in place.
        /// </summary>
        private void CancelBudgetRequest(long requestId, string connectionString, string payrollConnectionString)
        {
            // When no master request has this code, masterRequest is null and the next line
            // throws.
            var masterRequest = DapperDataLayer.Query<WfMasterRequest>(connectionString, $"Select * from [WF_MasterRequests]  where [MasterRequestCode] ={requestId} ").FirstOrDefault();
            // The header and details are those of the original request the cancellation points to,
            // not of the cancel request itself.
            var BudgetRequestCancel = DapperDataLayer.Query<WF_ManpowerBudgetRequest>(connectionString, $"Select * from [WF_ManpowerBudgetRequest]  where [MasterRequestCode] ={masterRequest.CancelRequestNumber} ").FirstOrDefault();
            var BudgetRequestCancelDetails = DapperDataLayer.Query<WF_ManpowerBudgetRequestDetails>(connectionString, $"Select * from [WF_ManpowerBudgetRequestDetails]  where [MasterRequestCode] ={masterRequest.CancelRequestNumber} ").ToList();


            foreach (var item in BudgetRequestCancelDetails)
            {
                var budgetKeys = new Dictionary<string, object> { { "PYear", BudgetRequestCancel.PYear }, { "Period", BudgetRequestCancel.Period }, { "SectionCode", BudgetRequestCancel.SectionCode }, { "PositionCode", item.PositionCode } };
                // No history for the key means the budget was created by the original request, so
                // the row is removed rather than restored.
                var budgetRequestInDB = DapperDataLayer.Query<int>(payrollConnectionString, "Select count(*) from [BudgetHistory]  where [PYear] =@PYear and [Period]=@Period and [SectionCode]=@SectionCode and [PositionCode]=@PositionCode", budgetKeys).FirstOrDefault();
                //1) delete row from dbo.BudgetAll
                if (budgetRequestInDB == 0)
                {
                    // Deletes the BudgetAll row for this exact year, period, section and position.
                    var deleteBudgetQuery = new StringBuilder();
                    deleteBudgetQuery.AppendLine(" delete [dbo].[BudgetAll]  ");
                    deleteBudgetQuery.AppendLine(" where [PYear] =@PYear and [Period]=@Period and [SectionCode]=@SectionCode and [PositionCode]=@PositionCode");
                    using (IDbConnection cn = new SqlConnection(payrollConnectionString))
                    {
                        cn.Execute(deleteBudgetQuery.ToString(), new { BudgetRequestCancel.PYear, BudgetRequestCancel.Period, BudgetRequestCancel.SectionCode, item.PositionCode });
                    }
                }
                else
                {
                    //3) Update dbo.BudgetAll
                    // The newest history row holds the budget the cancelled request overwrote.
                    var previousBudget = DapperDataLayer.Query<int>(payrollConnectionString, "Select Budget from [BudgetHistory]  where [PYear] =@PYear and [Period]=@Period and [SectionCode]=@SectionCode and [PositionCode]=@PositionCode order by [MDT] desc", budgetKeys).FirstOrDefault();
                    var updateBudgetQuery = new StringBuilder();
                    updateBudgetQuery.AppendLine("UPDATE [dbo].[BudgetAll] SET ");
                    updateBudgetQuery.AppendLine(" [Budget]=@Budget");
                    updateBudgetQuery.AppendLine(" ,[MDT]= GETDATE()");
                    updateBudgetQuery.AppendLine(" where [PYear] =@PYear and [Period]=@Period and [SectionCode]=@SectionCode and [PositionCode]=@PositionCode ");

                    using (IDbConnection cn = new SqlConnection(payrollConnectionString))
                    {
                        // Writes the restored budget with a fresh MDT; the history row it came
                        // from stays, so a later cancellation for the same key reads the same
                        // newest row again.
                        cn.Execute(updateBudgetQuery.ToString(), new { BudgetRequestCancel.PYear, BudgetRequestCancel.Period, BudgetRequestCancel.SectionCode, item.PositionCode, Budget = previousBudget });
                    }
                }
            }
        }

    }
}
