/*
 * Checks that migrating the branch database twice applies both migrations exactly once, in id
 * order, and leaves none pending.
 */
using System;
using System.Linq;
using DAL.Workflow.ApplicationContext;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Workflow.Tests
{
    public class MigrationsTests
    {
        [Fact]
        public void Migrate_AppliesBothMigrationsInOrderOnce()
        {
            using var db = new Databases();
            db.Get<WorkflowContext>().Database.Migrate();
            // This call comes from a new scope and uses a fresh context, so it has to read the
            // history table to skip both migrations.
            db.Get<WorkflowContext>().Database.Migrate();

            var applied = Databases.Query<string>(db.Branch, "select MigrationId from __EFMigrationsHistory order by MigrationId");
            Assert.Equal(new[] { "20230731122602_updateJobOfferRequest", "20250422113209_FingerAreaProjectTables" }, applied);
            Assert.Empty(db.Get<WorkflowContext>().Database.GetPendingMigrations());
        }
    }
}
