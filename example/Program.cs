// A caller's part: joins the libraries as a host would, saves and lists one overtime request, and
// copies one approved permission request into the payroll database.
using System;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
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
using Models.Workflow;
using Models.Workflow.AdministrativeRequests.Dto;
using SharedKernel.Global.Helper;

namespace Example
{
    public static class Program
    {
        public static async Task Main()
        {
            // Each call builds a new SQLite file in the temp folder from the schema script of the
            // same name beside the program, so the branch and payroll databases start empty of
            // rows on every run.
            var branch = CreateDatabase("branch");
            var payroll = CreateDatabase("payroll");
            // This setting is static and shared by the whole process, so it is set before any
            // service is resolved or run.
            AppConfiguration.PermissionNeedApprove = true;

            var services = new ServiceCollection();
            services.AddDbContext<WorkflowContext>(options => options
                .UseSqlite(branch, sqlite => sqlite.MigrationsAssembly("Migrations.Workflow"))
                // The migrations hold no model snapshot; EF Core would refuse to migrate without this.
                .ConfigureWarnings(warnings => warnings.Ignore(RelationalEventId.PendingModelChangesWarning)));
            // This open generic registration lets any IGenericRepository<T> resolve to
            // GenericRepository<T> for the same T.
            services.AddScoped(typeof(IGenericRepository<>), typeof(GenericRepository<>));
            services.AddScoped<IUnitOfWork, UnitOfWork>();
            services.AddScoped<OverTimeRequestLogic>();
            services.AddScoped<IOverTimeRequestAppService, OverTimeRequestAppService>();
            services.AddScoped<ISyncWithPayRollRepo, SyncWithPayRollRepo>();
            // The profile maps posted overtime data onto the stored request but leaves Id and
            // RowVersion as they are.
            services.AddAutoMapper(config => config.AddProfile<OverTimeRequestProfile>());

            using var provider = services.BuildServiceProvider();
            // Every service below comes from this one scope, so they all get the same scoped
            // WorkflowContext.
            using var scope = provider.CreateScope();
            // Migrate applies each migration in Migrations.Workflow that is not yet recorded in
            // the branch file's __EFMigrationsHistory.
            scope.ServiceProvider.GetRequiredService<WorkflowContext>().Database.Migrate();

            var overTime = scope.ServiceProvider.GetRequiredService<IOverTimeRequestAppService>();
            // No RequestID is given, so the call creates a new request rather than updating one.
            await overTime.InsertUpdateRequestData(new OverTimeRequestPostData
            {
                RequestPostData = new RequestPostData { EmployeeId = 7 },
                OverTimePeriodId = 2,
                OverTimePeriodDateTime = new DateTime(2026, 3, 1, 18, 0, 0),
                Comment = "late shift"
            }, CancellationToken.None);
            // The workflow lists the saved request in RequestView.
            Execute(branch, "insert into RequestView (RequestId, RequestTypeId, EmployeeId, EmployeeName, EmployeeSerialNumber, EmployeeType, RequestNumber, RequestStatusNameTrn) values (1, 3, 7, @Name, 123, 1, 'OT-1', 'Approved')", new { Name = "Sara Ali" });
            // A default search asks for page 1 with 10 rows and no state filter;
            // RequestActionStateId is null, which keeps every state.
            var grid = await overTime.GetOverTimeRequestGrid(new RequestSearchDto());
            foreach (var row in grid.Result)
                Console.WriteLine($"Overtime request {row.Id} ({row.RequestNo}): {row.Name}, serial {row.EmployeeSerialNumberSTR}, {row.EmployeeTypeSTR}, period {row.OverTimePeriodId} at {row.OverTimePeriodDateTime:yyyy-MM-dd HH:mm}, {row.Comment}");

            // The start and end times are stored as text. The 90 minutes match 08:30 to 10:00.
            Execute(branch, "insert into WF_PermissionRequest (PermissionRequestId, EmployeeId, DepartmentApproval, MainType, PermissionsDate, TimeFrom, TimeTo, TotalMinutes, Reason, PYear, Period) values (501, 7, 1, 0, @Date, '08:30:00', '10:00:00', 90, 'bank', 2026, 3)", new { Date = new DateTime(2026, 3, 2) });
            // This sync reads the branch connection and writes to the payroll connection. It is
            // the step that copies the WF_PermissionRequest row inserted above.
            scope.ServiceProvider.GetRequiredService<ISyncWithPayRollRepo>().SyncRequestWithPayRoll(2, branch, payroll, 0);
            using var connection = new SqlConnection(payroll);
            foreach (var row in connection.Query("select MySerial, EmployeeCode, PermissionsDate, TimeFrom, TimeTo, TotalMinutes, WebLinkSerial from TimePermissions"))
                Console.WriteLine($"Payroll time permission {row.MySerial}: employee {row.EmployeeCode}, {row.PermissionsDate} {row.TimeFrom}-{row.TimeTo}, {row.TotalMinutes} minutes, request {row.WebLinkSerial}");
        }

        private static string CreateDatabase(string schema)
        {
            // The GUID in the file name keeps runs and schemas from sharing a file. The files are
            // not deleted afterwards.
            var connectionString = $"Data Source={Path.Combine(Path.GetTempPath(), $"{schema}-{Guid.NewGuid():N}.db")}";
            // The whole schema script runs as a single command text.
            Execute(connectionString, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, schema + ".sql")));
            return connectionString;
        }

        private static void Execute(string connectionString, string sql, object parameters = null)
        {
            // Each call opens and closes its own connection. Outside a TransactionScope, every
            // statement commits on its own.
            using var connection = new SqlConnection(connectionString);
            connection.Execute(sql, parameters);
        }
    }
}
