/*
 * Builds the query behind the overtime request grid. It first narrows RequestView rows to overtime
 * requests, and optionally to one creator and a set of action states. It then joins those rows to
 * the stored overtime requests by request id and projects each pair into a grid row. The ordered
 * query is handed, still unexecuted, to PagingQuery together with the search. Both repositories
 * arrive through the constructor and are only read here.
 */
using System.Linq;
using DAL.Workflow.RepositoryInterfaces;
using DALTATO.ExtensionMethods.Paging;
using Models.BasicData.Views;
using Models.Workflow;
using Models.Workflow.AdministrativeRequests;
using Models.Workflow.AdministrativeRequests.Dto;
using Models.Workflow.Enums;

namespace BLL.Workflow.ApplicationLogics.AdministrativeRequests
{
    public class OverTimeRequestLogic
    {
        private readonly IGenericRepository<OverTimeRequest> _overTimeRequestRepository;
        private readonly IGenericRepository<RequestView> _requestViewRepository;

        public OverTimeRequestLogic(IGenericRepository<OverTimeRequest> overTimeRequestRepository, IGenericRepository<RequestView> requestViewRepository)
        {
            _overTimeRequestRepository = overTimeRequestRepository;
            _requestViewRepository = requestViewRepository;
        }

        /// <summary>
        /// The overtime requests joined with their RequestView rows, kept to the search's creator
        /// and state ids, with the page the search asks for.
        /// </summary>
        public PagingQuery<OverTimeRequestGridDto> GetOverTimeRequestGrid(RequestSearchDto search)
        {
            // When creatorData is null, the null-conditional access yields a null creatorId, and
            // the creator filter below is skipped, so every creator's requests stay in.
            var creatorId = search.creatorData?.creatorId;
            var stateIds = search.RequestActionStateIds;
            // Compares against the int value of RequestTypes.OverTimeRequest, which is 3, so view
            // rows of any other request type never reach the join.
            var requestViews = _requestViewRepository.ListQueryable.Where(x => x.RequestTypeId == (int)RequestTypes.OverTimeRequest);
            if (creatorId != null)
                requestViews = requestViews.Where(x => x.CreatorId == creatorId);
            // An empty state list means no state filter. A non-empty list keeps only views whose
            // action state is set and listed, so views with a null state drop out, e.g. ids {2, 5}
            // keep states 2 and 5 and drop null.
            if (stateIds.Count > 0)
                requestViews = requestViews.Where(x => x.RequestActionStateId != null && stateIds.Contains(x.RequestActionStateId.Value));

            // An inner join: overtime requests with no matching view, or with a null RequestId,
            // are left out, and a request matching two view rows appears twice. Ordering by Id
            // gives paging a fixed order between calls.
            var query = from overTimeRequest in _overTimeRequestRepository.ListQueryable
                        join requestView in requestViews
                        on overTimeRequest.Id equals requestView.RequestId
                        orderby overTimeRequest.Id
                        select new OverTimeRequestGridDto
                        {
                            // Name, IDLable, GroupName and EmployeeLabel all receive the employee
                            // name; EmployeeSerialNumberSTR and EmployeeTypeSTR are not assigned
                            // and stay null.
                            Id = overTimeRequest.Id,
                            Name = requestView.EmployeeName,
                            IDLable = requestView.EmployeeName,
                            GroupName = requestView.EmployeeName,
                            RequestID = overTimeRequest.RequestId,
                            RequestNo = requestView.RequestNumber,
                            RequestStatusLabel = requestView.RequestStatusNameTrn,
                            EmployeeMobile = requestView.EmployeeMobile,
                            EmployeeLabel = requestView.EmployeeName,
                            EmployeeSerialNumber = requestView.EmployeeSerialNumber,
                            EmployeeType = requestView.EmployeeType,
                            NumberOfEmployeeTransferRequest = overTimeRequest.NumberOfEmployeeTransferRequest,
                            OverTimePeriodId = overTimeRequest.OverTimePeriodId,
                            OverTimePeriodDateTime = overTimeRequest.OverTimePeriodDateTime,
                            OutingsPeriodId = overTimeRequest.OutingsPeriodId,
                            OutingsPeriodDateTime = overTimeRequest.OutingsPeriodDateTime,
                            DayOffTimePeriodId = overTimeRequest.DayOffTimePeriodId,
                            DayOffTimePeriodDateTime = overTimeRequest.DayOffTimePeriodDateTime,
                            Comment = overTimeRequest.Comment
                        };
            // The query is passed on unexecuted; no row is read inside this method, and the
            // creator and state filters built above travel with it.
            return new PagingQuery<OverTimeRequestGridDto>(query, search);
        }
    }
}
