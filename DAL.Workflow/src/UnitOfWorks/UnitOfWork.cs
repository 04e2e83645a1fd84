/*
 * Unit of work that commits, in one SaveChangesAsync call, every change staged on the
 * WorkflowContext it shares with the repositories.
 */
using System.Threading.Tasks;
using DAL.Workflow.ApplicationContext;

namespace DAL.BasicData.UnitOfWorks
{
    public interface IUnitOfWork
    {
        Task<int> SaveChangesAsync();
    }

    public class UnitOfWork : IUnitOfWork
    {
        private readonly WorkflowContext _context;

        public UnitOfWork(WorkflowContext context)
        {
            _context = context;
        }

        public Task<int> SaveChangesAsync()
        {
            return _context.SaveChangesAsync();
        }
    }
}
