using System.Collections.Generic;
using DALTATO.ExtensionMethods.Paging;

namespace Models.Workflow
{
    public class CreatorData
    {
        public long? creatorId { get; set; }
    }

    /// <summary>A grid search over requests: whose, in which state, and which page.</summary>
    public class RequestSearchDto : PagingCriteria
    {
        public CreatorData creatorData { get; set; }

        /// <summary>The state the caller picked; null keeps every state.</summary>
        public int? RequestActionStateId { get; set; }

        /// <summary>The state ids the query keeps; empty keeps all.</summary>
        public List<int> RequestActionStateIds { get; set; } = new List<int>();

        public void FillRequestActionStateIds()
        {
            RequestActionStateIds = RequestActionStateId.HasValue ? new List<int> { RequestActionStateId.Value } : new List<int>();
        }
    }
}
