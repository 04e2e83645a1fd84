using System.Linq;
using System.Threading.Tasks;

namespace DAL.Workflow.RepositoryInterfaces
{
    public interface IGenericRepository<T> where T : class
    {
        /// <summary>While true, ListQueryable reads without tracking.</summary>
        bool checkReadonly { get; set; }

        IQueryable<T> ListQueryable { get; }

        Task CreateAsync(T entity);

        Task<T> FindByIDAsync(object id);

        /// <summary>Marks the entity changed; its save is checked against its own concurrency token.</summary>
        void Update(T entity);
    }
}
