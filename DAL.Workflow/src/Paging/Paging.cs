using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace DALTATO.ExtensionMethods.Paging
{
    /// <summary>Which page a query returns; pages count from 1.</summary>
    public class PagingCriteria
    {
        public int PageNumber { get; set; } = 1;
        public int PageSize { get; set; } = 10;
    }

    /// <summary>One page of rows and the count of all rows that matched.</summary>
    public class PagingResult<T>
    {
        public List<T> Result { get; set; }
        public int TotalCount { get; set; }
    }

    /// <summary>A query with the page that is to be read from it.</summary>
    public class PagingQuery<T>
    {
        public PagingQuery(IQueryable<T> query, PagingCriteria criteria)
        {
            Query = query;
            Criteria = criteria;
        }

        public IQueryable<T> Query { get; }
        public PagingCriteria Criteria { get; }
    }

    public static class PagingExtensions
    {
        public static async Task<PagingResult<T>> ToPagingListAsync<T>(this IQueryable<T> query, PagingCriteria criteria)
        {
            return new PagingResult<T>
            {
                TotalCount = await query.CountAsync(),
                Result = await query.Skip((criteria.PageNumber - 1) * criteria.PageSize).Take(criteria.PageSize).ToListAsync()
            };
        }

        public static Task<PagingResult<T>> ToGridResultAsync<T>(this PagingQuery<T> pagingQuery)
        {
            return pagingQuery.Query.ToPagingListAsync(pagingQuery.Criteria);
        }
    }
}
