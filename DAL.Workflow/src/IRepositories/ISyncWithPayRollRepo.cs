/*
 * Contract for copying workflow requests from a branch database to payroll. It has a general sync
 * by request type and separate syncs for permission, vacation, overtime and final overtime
 * requests. Each sync takes both connection strings and a main type byte. Two inserts write a
 * vacation request or one of its signatures to payroll and return an int.
 */
using DAL.Workflow.Models;

namespace DAL.Workflow.IRepositories
{
    public interface ISyncWithPayRollRepo
    {
        /// <summary>
        /// requestId is optional and defaults to 0 when omitted.
        /// </summary>
        void SyncRequestWithPayRoll(int requestType, string connectionString, string payrollConnectionString, byte mainType, long requestId = 0);
        void SyncPermissionRequestWithPayRoll(string branchConnectionString, string payrollConnectionString, byte mainType, bool permissionNeedApprove, long permissionRequestId);
        void SyncVacationRequestWithPayRoll(string branchConnectionString, string payrollConnectionString, byte mainType, long unitNumber, bool isWebTransaction);
        void SyncOverTimeRequestWithPayRoll(string branchConnectionString, string payrollConnectionString, byte mainType, long overTimeRequestId);
        /// <summary>
        /// isWebTransaction is passed here as its own argument, alongside the IsWebTransaction
        /// field of OverTimeConfigParameters.
        /// </summary>
        void SyncOverTimeFinalRequestWithPayRoll(string branchConnectionString, string payrollConnectionString, byte mainType, long overTimeRequestId, bool isWebTransaction);
        int InsertVacationRequest(VacationRequestModel vacationRequest, string payrollConnectionString);
        int InsertVacationsRequestsSignature(VacationsRequestsSignatureModel itemSign, string payrollConnectionString);
    }
}
