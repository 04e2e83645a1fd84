/*
 * Lists overtime requests for a paged grid, reports whether an employee already has one, and
 * creates or updates one from posted data. Both reads join or filter the shared request view on
 * the overtime request type, so only overtime-type rows count. The save path picks between insert
 * and update from whether the posted RequestID is null. It then commits through the overtime unit
 * of work, and SQL errors propagate to the caller.
 */
using AutoMapper.Execution;
using BLL.Workflow._AppServices;
using BLL.Workflow._IAppServices;
using BLL.Workflow._IAppServices.AdministrativeRequests;
using DAL.BasicData.UnitOfWorks;
using DAL.Workflow;
using DAL.Workflow.RepositoryInterfaces;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Models.BasicData.Views;
using Models.Workflow.AdministrativeRequests;
using Models.Workflow.AdministrativeRequests.Dto;
using Models.Workflow.Enums;
using SharedKernel.Global;
using DALTATO.ExtensionMethods.Paging;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BLL.Workflow.AppServices.AdministrativeRequests
{
    public partial class OverTimeRequestAppService : WFCommonRequestFunctions, IOverTimeRequestAppService, ILogData, ISendMailData
    {
        public async Task<PagingResult<OverTimeRequestGridDto>> getList(OverTimeRequestGridCriteria criteria, CancellationToken ct)
        {
            // Inner join on the overtime row's Id and the view's RequestId, so an overtime request
            // with no matching overtime-type view row is left out of the grid. Ordering by Id
            // gives the page split a fixed order.
            return
            await (from overTimeRequest in OverTimeRequestRepository.ListQueryable
                   join requestView in RequestViewRepository.ListQueryable.Where(x => x.RequestTypeId == (int)RequestTypes.OverTimeRequest)
                   on overTimeRequest.Id equals requestView.RequestId
                   orderby overTimeRequest.Id
                   select new OverTimeRequestGridDto
                   {
                       // Name, IDLable, GroupName and EmployeeLabel all take the employee name
                       // from the view.
                       Id = overTimeRequest.Id,
                       Name = requestView.EmployeeName,
                       IDLable = requestView.EmployeeName,
                       GroupName = requestView.EmployeeName,
                       RequestID = overTimeRequest.RequestId,
                       RequestNo = requestView.RequestNumber,
                       RequestStatusLabel = requestView.RequestStatusNameTrn,
                       EmployeeMobile = requestView.EmployeeMobile,
                       EmployeeLabel = requestView.EmployeeName,
                       NumberOfEmployeeTransferRequest = overTimeRequest.NumberOfEmployeeTransferRequest,
                       OverTimePeriodId = overTimeRequest.OverTimePeriodId,
                       OverTimePeriodDateTime = overTimeRequest.OverTimePeriodDateTime,
                       OutingsPeriodId = overTimeRequest.OutingsPeriodId,
                       OutingsPeriodDateTime = overTimeRequest.OutingsPeriodDateTime,
                       DayOffTimePeriodId = overTimeRequest.DayOffTimePeriodId,
                       DayOffTimePeriodDateTime = overTimeRequest.DayOffTimePeriodDateTime,
                       Comment = overTimeRequest.Comment
                   })
                .ToPagingListAsync(criteria);
        }

        /// <summary>
        /// Answers from the request view alone: any overtime-type row for the posted EmployeeId
        /// yields true. No request repository row is read.
        /// </summary>
        public async Task<bool?> hasRequest(OverTimeRequestPostData overTimeRequestPostData)
        {
            try
            {
                OverTimeRequestRepository.checkReadonly = false;

                var requestView = RequestViewRepository.ListQueryable.Where(x => x.RequestTypeId == (int)RequestTypes.OverTimeRequest
                && x.EmployeeId == overTimeRequestPostData.RequestPostData.EmployeeId);

                // Count runs the query at once. For example, an employee with two overtime rows
                // gives 2 and returns true, while none gives 0 and returns false.
                if (requestView.Count() == 0)
                {
                    return (false);
                }
                else
                {
                    return (true);
                }
            }
            catch (Exception Ex)
            {
                // Error 547 is rethrown on its own branch, and any other exception is rethrown
                // below, so every failure reaches the caller.
                if (Ex is SqlException)
                {
                    var sqlException = (SqlException)Ex;

                    if (sqlException.Number == 547) throw (sqlException);
                }

                throw (Ex);
            }
        }

        /// <summary>
        /// Returns true only after SaveChangesAsync completes. A failure surfaces as an exception,
        /// not false.
        /// </summary>
        public async Task<bool> InsertUpdateRequestData(OverTimeRequestPostData overTimeRequestPostData, CancellationToken ct)
        {
            try
            {

                // A null RequestID marks a new request. Any value is treated as the key of an
                // existing overtime request.
                if (overTimeRequestPostData.RequestPostData.RequestID == null)
                {
                    var overTimeRequest = Map<OverTimeRequest>(overTimeRequestPostData);
                    await OverTimeRequestRepository.CreateAsync(overTimeRequest);
                }
                else
                {
                    // The stored entity is loaded first, so the mapping below writes the posted
                    // values onto it rather than building a new one.
                    var overTimeRequest = await OverTimeRequestRepository.FindByIDAsync(overTimeRequestPostData.RequestPostData.RequestID.Value);

                    overTimeRequest = Map(overTimeRequestPostData, overTimeRequest);

                    // Carries the client's concurrency stamp onto the entity before it is marked
                    // updated.
                    overTimeRequest.SetRowVersion(overTimeRequestPostData.RequestPostData.ConcurrencyStamp);

                    OverTimeRequestRepository.Update(overTimeRequest);
                }

                // One commit covers whichever branch ran. Neither CreateAsync nor Update is
                // followed by a save of its own.
                await OverTimeRequestUnitOfWork.SaveChangesAsync();

                return (true);

            }
            catch (Exception Ex)
            {
                if (Ex is SqlException)
                {
                    var sqlException = (SqlException)Ex;

                    if (sqlException.Number == 547) throw (sqlException);
                }

                throw (Ex);
            }
        }
    }
}
