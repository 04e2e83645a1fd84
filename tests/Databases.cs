/*
 * Test fixture that gives each instance its own new branch and payroll SQLite files, built from
 * the two schema scripts, together with a service provider wired the same way the example wires
 * it. Get opens a new scope on every call, so two services fetched with Get never share a
 * WorkflowContext. The fixture keeps those scopes and disposes them together with the provider.
 * The static helpers send SQL through SqlConnection and Dapper, using one connection for each
 * call.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using BLL.Workflow._IAppServices.AdministrativeRequests;
using BLL.Workflow.ApplicationLogics.AdministrativeRequests;
using BLL.Workflow.AppServices.AdministrativeRequests;
using BLL.Workflow.AutoMapperProfiles;
using DAL.BasicData.UnitOfWorks;
using DAL.Workflow.ApplicationContext;
using DAL.Workflow.IRepositories;
using DAL.Workflow.Repositories;
using DAL.Workflow.RepositoryInterfaces;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using SharedKernel.Global.Helper;
using Xunit;

// AppConfiguration is static: tests that set it must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Workflow.Tests
{
    /// <summary>
    /// Fresh branch and payroll SQLite files made from the two schemas, and the classes joined
    /// as the example joins them.
    /// </summary>
    public sealed class Databases : IDisposable
    {
        private readonly ServiceProvider _provider;
        private readonly List<IServiceScope> _scopes = new List<IServiceScope>();

        public Databases()
        {
            // These static settings are reset on each construction because an earlier test may
            // have changed them.
            AppConfiguration.PermissionNeedApprove = true;
            AppConfiguration.IsWebTransaction = false;
            var services = new ServiceCollection();
            // The Branch and Payroll initializers run before the constructor body, so Branch is
            // already set when it is captured here.
            services.AddDbContext<WorkflowContext>(options => options
                .UseSqlite(Branch, sqlite => sqlite.MigrationsAssembly("Migrations.Workflow"))
                .ConfigureWarnings(warnings => warnings.Ignore(RelationalEventId.PendingModelChangesWarning)));
            services.AddScoped(typeof(IGenericRepository<>), typeof(GenericRepository<>));
            services.AddScoped<IUnitOfWork, UnitOfWork>();
            services.AddScoped<OverTimeRequestLogic>();
            services.AddScoped<IOverTimeRequestAppService, OverTimeRequestAppService>();
            services.AddScoped<ISyncWithPayRollRepo, SyncWithPayRollRepo>();
            services.AddAutoMapper(config => config.AddProfile<OverTimeRequestProfile>());
            _provider = services.BuildServiceProvider();
        }

        /// <summary>
        /// Each fixture gets fresh files, so tests never see rows from one another.
        /// </summary>
        public string Branch { get; } = Create("branch");
        public string Payroll { get; } = Create("payroll");

        /// <summary>A service from a scope of its own, as one request of a host gets it.</summary>
        public T Get<T>()
        {
            // The scope is kept so that Dispose can release it. Disposing it here would dispose
            // the service before the caller uses it.
            var scope = _provider.CreateScope();
            _scopes.Add(scope);
            return scope.ServiceProvider.GetRequiredService<T>();
        }

        public void Sync(int requestType, byte mainType = 0, long requestId = 0)
        {
            // mainType and requestId are passed through as they arrive, and both default to 0.
            Get<ISyncWithPayRollRepo>().SyncRequestWithPayRoll(requestType, Branch, Payroll, mainType, requestId);
        }

        public void AddBranch(string table, object row) => Insert(Branch, table, row);
        public void AddPayroll(string table, object row) => Insert(Payroll, table, row);
        public List<dynamic> PayrollRows(string sql) => Rows(Payroll, sql);

        /// <summary>IsSynced of a branch row, by its table's key column.</summary>
        public long IsSynced(string table, string key, long id) => Query<long>(Branch, $"select IsSynced from {table} where {key} = @id", new { id }).Single();

        public static void Insert(string connectionString, string table, object row)
        {
            var names = row.GetType().GetProperties().Select(x => x.Name).ToList();
            Execute(connectionString, $"insert into {table} ({string.Join(",", names)}) values ({string.Join(",", names.Select(x => "@" + x))})", row);
        }

        public static void Execute(string connectionString, string sql, object parameters = null)
        {
            using var connection = new SqlConnection(connectionString);
            connection.Execute(sql, parameters);
        }

        public static List<T> Query<T>(string connectionString, string sql, object parameters = null)
        {
            using var connection = new SqlConnection(connectionString);
            return connection.Query<T>(sql, parameters).ToList();
        }

        public static List<dynamic> Rows(string connectionString, string sql, object parameters = null) => Query<dynamic>(connectionString, sql, parameters);

        public void Dispose()
        {
            // Scopes are disposed before the provider that created them.
            _scopes.ForEach(x => x.Dispose());
            _provider.Dispose();
        }

        private static string Create(string schema)
        {
            // The GUID keeps the files of separate fixtures and schemas apart.
            var connectionString = $"Data Source={Path.Combine(Path.GetTempPath(), $"{schema}-{Guid.NewGuid():N}.db")}";
            Execute(connectionString, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, schema + ".sql")));
            return connectionString;
        }
    }
}
