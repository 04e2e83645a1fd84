/*
 * Generic Entity Framework repository over WorkflowContext. Reads go through ListQueryable.
 * CreateAsync and Update only stage changes in the context, so nothing reaches the database until
 * the shared context is saved.
 */
using System.Linq;
using System.Threading.Tasks;
using DAL.Workflow.ApplicationContext;
using DAL.Workflow.RepositoryInterfaces;
using Microsoft.EntityFrameworkCore;

namespace DAL.Workflow.Repositories
{
    public class GenericRepository<T> : IGenericRepository<T> where T : class
    {
        private readonly WorkflowContext _context;

        public GenericRepository(WorkflowContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Defaults to true, so ListQueryable returns untracked entities unless a caller sets it to
        /// false before querying.
        /// </summary>
        public bool checkReadonly { get; set; } = true;

        public IQueryable<T> ListQueryable => checkReadonly ? _context.Set<T>().AsNoTracking() : _context.Set<T>();

        /// <summary>
        /// Only stages the insert; the row is written when the same context is saved.
        /// </summary>
        public async Task CreateAsync(T entity)
        {
            await _context.Set<T>().AddAsync(entity);
        }

        public async Task<T> FindByIDAsync(object id)
        {
            return await _context.Set<T>().FindAsync(id);
        }

        public void Update(T entity)
        {
            var entry = _context.Update(entity);
            // The save must match the token the entity carries now (the one the user edited),
            // not the one read with it.
            foreach (var token in entry.Properties.Where(x => x.Metadata.IsConcurrencyToken))
            {
                token.OriginalValue = token.CurrentValue;
            }
        }
    }
}
