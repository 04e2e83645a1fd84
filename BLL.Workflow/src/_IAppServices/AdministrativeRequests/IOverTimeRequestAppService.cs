/*
 * Contract of the overtime request app service. It offers a paged grid from a request search or
 * from paging criteria. It can check whether a posted request exists, an answer that may be null.
 * It can also insert or update posted data, reporting success as a bool.
 */
using System.Threading;
using System.Threading.Tasks;
using DALTATO.ExtensionMethods.Paging;
using Models.Workflow;
using Models.Workflow.AdministrativeRequests.Dto;

namespace BLL.Workflow._IAppServices.AdministrativeRequests
{
    public interface IOverTimeRequestAppService
    {
        Task<PagingResult<OverTimeRequestGridDto>> GetOverTimeRequestGrid(RequestSearchDto search);
        Task<PagingResult<OverTimeRequestGridDto>> getList(OverTimeRequestGridCriteria criteria, CancellationToken ct);
        Task<bool?> hasRequest(OverTimeRequestPostData overTimeRequestPostData);
        Task<bool> InsertUpdateRequestData(OverTimeRequestPostData overTimeRequestPostData, CancellationToken ct);
    }
}
