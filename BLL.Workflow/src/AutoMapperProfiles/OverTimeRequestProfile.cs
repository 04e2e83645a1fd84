using AutoMapper;
using Models.Workflow.AdministrativeRequests;
using Models.Workflow.AdministrativeRequests.Dto;

namespace BLL.Workflow.AutoMapperProfiles
{
    /// <summary>Posted overtime data onto the stored request; its identity and stamp are left alone.</summary>
    public class OverTimeRequestProfile : Profile
    {
        public OverTimeRequestProfile()
        {
            CreateMap<OverTimeRequestPostData, OverTimeRequest>()
                .ForMember(x => x.Id, x => x.Ignore())
                .ForMember(x => x.RowVersion, x => x.Ignore());
        }
    }
}
