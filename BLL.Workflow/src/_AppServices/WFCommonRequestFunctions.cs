/*
 * Base class for request app services that keeps one IMapper and offers subclasses two thin
 * AutoMapper calls.
 */
using AutoMapper;

namespace BLL.Workflow._AppServices
{
    /// <summary>What the workflow request services share: mapping posted data onto models.</summary>
    public abstract class WFCommonRequestFunctions
    {
        private readonly IMapper _mapper;

        protected WFCommonRequestFunctions(IMapper mapper)
        {
            _mapper = mapper;
        }

        /// <summary>
        /// Builds a new T from source using the mapper's configured maps.
        /// </summary>
        protected T Map<T>(object source)
        {
            return _mapper.Map<T>(source);
        }

        /// <summary>
        /// Copies source's values onto the existing destination object and returns the result of
        /// the mapper call.
        /// </summary>
        protected TDestination Map<TSource, TDestination>(TSource source, TDestination destination)
        {
            return _mapper.Map(source, destination);
        }
    }
}
