/*
 * Wires the overtime request app service, a partial class that also implements the request, log
 * and mail interfaces. The constructor gives the mapper to the shared base and keeps the two
 * repositories, the unit of work and the grid logic. These are exposed as get-only properties, set
 * once here and never replaced afterwards.
 */
using AutoMapper;
using BLL.Workflow._AppServices;
using BLL.Workflow._IAppServices;
using BLL.Workflow._IAppServices.AdministrativeRequests;
using BLL.Workflow.ApplicationLogics.AdministrativeRequests;
using DAL.BasicData.UnitOfWorks;
using DAL.Workflow.RepositoryInterfaces;
using Models.BasicData.Views;
using Models.Workflow.AdministrativeRequests;

namespace BLL.Workflow.AppServices.AdministrativeRequests
{
    public partial class OverTimeRequestAppService : WFCommonRequestFunctions, IOverTimeRequestAppService, ILogData, ISendMailData
    {
        /// <summary>
        /// The mapper is handed to WFCommonRequestFunctions, which keeps it privately for its Map
        /// helpers; the other four dependencies are stored as they are given, with no null checks.
        /// </summary>
        public OverTimeRequestAppService(IMapper mapper,
            IGenericRepository<OverTimeRequest> overTimeRequestRepository,
            IGenericRepository<RequestView> requestViewRepository,
            IUnitOfWork overTimeRequestUnitOfWork,
            OverTimeRequestLogic overTimeRequestLogic)
            : base(mapper)
        {
            OverTimeRequestRepository = overTimeRequestRepository;
            RequestViewRepository = requestViewRepository;
            OverTimeRequestUnitOfWork = overTimeRequestUnitOfWork;
            OverTimeRequestLogic = overTimeRequestLogic;
        }

        #region Properties
        /// <summary>
        /// Both repository properties hold the same repository types that OverTimeRequestLogic
        /// receives.
        /// </summary>
        public IGenericRepository<OverTimeRequest> OverTimeRequestRepository { get; }
        public IGenericRepository<RequestView> RequestViewRepository { get; }
        public IUnitOfWork OverTimeRequestUnitOfWork { get; }
        public OverTimeRequestLogic OverTimeRequestLogic { get; }
        #endregion Properties
    }
}
