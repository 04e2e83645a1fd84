/*
 * EF Core context over overtime requests and the keyless RequestView view. The model marks
 * RowVersion as a concurrency token. SaveChangesAsync stamps each added or modified overtime
 * request with fresh bytes before the base save runs. Later updates and deletes are therefore
 * checked against a stamp that changes on every write.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Models.BasicData.Views;
using Models.Workflow.AdministrativeRequests;

namespace DAL.Workflow.ApplicationContext
{
    public class WorkflowContext : DbContext
    {
        public WorkflowContext(DbContextOptions<WorkflowContext> options)
            : base(options)
        {
        }

        public DbSet<OverTimeRequest> OverTimeRequests { get; set; }
        public DbSet<RequestView> RequestViews { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // As a concurrency token, the originally read RowVersion is added to the WHERE clause
            // of updates and deletes; if no row matches, EF Core throws
            // DbUpdateConcurrencyException.
            modelBuilder.Entity<OverTimeRequest>().Property(x => x.RowVersion).IsConcurrencyToken();
            // Keyless entities are never tracked, so RequestView rows can be queried but never
            // inserted, updated or deleted through this context.
            modelBuilder.Entity<RequestView>().HasNoKey().ToView("RequestView");
        }

        /// <summary>
        /// Gives every added or changed overtime request a new RowVersion, as SQL Server's rowversion does;
        /// SQLite makes none by itself.
        /// </summary>
        public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
        {
            // Deleted and unchanged entries keep their stamp; only rows about to be written get a
            // new one.
            foreach (var entry in ChangeTracker.Entries<OverTimeRequest>().Where(x => x.State == EntityState.Added || x.State == EntityState.Modified))
            {
                // A new Guid gives 16 fresh bytes, so two saves of the same row never leave the
                // same stamp.
                entry.Entity.RowVersion = Guid.NewGuid().ToByteArray();
            }
            return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        }
    }
}
