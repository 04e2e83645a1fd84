/*
 * Runs the overtime app service against a fresh branch database for each test, since xUnit makes a
 * new instance, and so a new fixture, per test. The tests cover creating and then updating a
 * request with concurrency stamps, refusing a stale stamp, the list and grid queries with their
 * join, filters and paging, and the per-employee check for existing requests.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BLL.Workflow._IAppServices.AdministrativeRequests;
using Microsoft.EntityFrameworkCore;
using Models.Workflow;
using Models.Workflow.AdministrativeRequests.Dto;
using Xunit;

namespace Workflow.Tests
{
    public class OverTimeRequestAppServiceTests : IDisposable
    {
        private readonly Databases _db = new Databases();

        public void Dispose() => _db.Dispose();

        /// <summary>
        /// A null id and stamp creates a request; an id with the stamp read back updates it. Each
        /// call resolves the service in a new scope, so no tracked entity is carried from one save
        /// to the next.
        /// </summary>
        private Task<bool> Save(long? id, byte[] stamp, string comment)
        {
            return _db.Get<IOverTimeRequestAppService>().InsertUpdateRequestData(new OverTimeRequestPostData
            {
                RequestPostData = new RequestPostData { RequestID = id, ConcurrencyStamp = stamp },
                OverTimePeriodId = 2,
                OverTimePeriodDateTime = new DateTime(2026, 3, 1, 18, 0, 0),
                Comment = comment
            }, CancellationToken.None);
        }

        /// <summary>
        /// Single fails unless there is exactly one row, which also shows that an update added no
        /// second row.
        /// </summary>
        private dynamic StoredRow() => Databases.Rows(_db.Branch, "select * from OverTimeRequests").Single();

        // Overtime requests 1..count, each listed in RequestView as employee 7's overtime request.
        private void SeedRequests(int count)
        {
            for (var id = 1; id <= count; id++)
            {
                Databases.Insert(_db.Branch, "OverTimeRequests", new { Id = id, Comment = $"request {id}" });
                // CreatorId = id % 2 gives creators 1, 0, 1, 0, 1 for ids 1 to 5.
                // RequestActionStateId = id gives each request a state of its own. The mobile for
                // id 1 is "0501".
                Databases.Insert(_db.Branch, "RequestView", new { RequestId = id, RequestTypeId = 3, EmployeeId = 7, EmployeeName = $"Name {id}", EmployeeMobile = $"050{id}", RequestNumber = $"OT-{id}", RequestStatusNameTrn = "Approved", CreatorId = id % 2, RequestActionStateId = id });
            }
        }

        [Fact]
        public async Task InsertUpdateRequestData_CreatesThenUpdatesWithTheReadStamp()
        {
            Assert.True(await Save(null, null, "late shift"));
            var created = StoredRow();
            Assert.Equal(2L, created.OverTimePeriodId);
            // The date is compared as the text SQLite stores, since the reader gives text columns
            // back as strings.
            Assert.Equal("2026-03-01 18:00:00", created.OverTimePeriodDateTime);
            Assert.Equal("late shift", created.Comment);
            Assert.NotNull(created.RowVersion);

            Assert.True(await Save(created.Id, created.RowVersion, "early shift"));
            var updated = StoredRow();
            Assert.Equal("early shift", updated.Comment);
            // A successful update must change the stamp, so the stamp read before it goes stale.
            Assert.NotEqual((byte[])created.RowVersion, (byte[])updated.RowVersion);
        }

        [Fact]
        public async Task InsertUpdateRequestData_StaleStampIsRefused()
        {
            await Save(null, null, "late shift");
            var created = StoredRow();
            await Save(created.Id, created.RowVersion, "early shift");

            // created.RowVersion is the stamp from before the second save. The third save is
            // refused, and the second save's comment remains.
            await Assert.ThrowsAsync<DbUpdateConcurrencyException>(() => Save(created.Id, created.RowVersion, "night shift"));
            Assert.Equal("early shift", StoredRow().Comment);
        }

        [Fact]
        public async Task GetList_JoinsOvertimeViewRowsAndPages()
        {
            SeedRequests(3);
            Databases.Insert(_db.Branch, "OverTimeRequests", new { Id = 4 });
            // Request 4 has request type 2 rather than 3, so it must drop out; that is why
            // TotalCount is 3 and not 4.
            Databases.Insert(_db.Branch, "RequestView", new { RequestId = 4, RequestTypeId = 2, EmployeeName = "Other type" });

            var page = await _db.Get<IOverTimeRequestAppService>().getList(new OverTimeRequestGridCriteria { PageNumber = 1, PageSize = 2 }, CancellationToken.None);

            Assert.Equal(3, page.TotalCount);
            // Page 1 of size 2 takes the first two of the three overtime requests.
            Assert.Equal(new long[] { 1, 2 }, page.Result.Select(x => x.Id));
            var first = page.Result[0];
            Assert.Equal(("Name 1", "OT-1", "Approved", "0501", "request 1"), (first.Name, first.RequestNo, first.RequestStatusLabel, first.EmployeeMobile, first.Comment));
        }

        [Fact]
        public async Task GetOverTimeRequestGrid_FormatsSerialAndType()
        {
            SeedRequests(2);
            // Serial 123 should come back in Arabic-Indic digits, and type 2 should come back as
            // the text "Contractor". Request 2 keeps a null serial and type, which must stay null.
            Databases.Execute(_db.Branch, "update RequestView set EmployeeSerialNumber = 123, EmployeeType = 2 where RequestId = 1");

            var grid = await _db.Get<IOverTimeRequestAppService>().GetOverTimeRequestGrid(new RequestSearchDto());

            Assert.Equal(2, grid.TotalCount);
            Assert.Equal(("١٢٣", "Contractor"), (grid.Result[0].EmployeeSerialNumberSTR, grid.Result[0].EmployeeTypeSTR));
            Assert.Equal((null, null), (grid.Result[1].EmployeeSerialNumberSTR, grid.Result[1].EmployeeTypeSTR));
        }

        [Fact]
        public async Task GetOverTimeRequestGrid_KeepsToCreatorStateAndPage()
        {
            SeedRequests(5);
            var service = _db.Get<IOverTimeRequestAppService>();

            // Creator 1 holds the odd ids, so the result is 1, 3 and 5.
            var byCreator = await service.GetOverTimeRequestGrid(new RequestSearchDto { creatorData = new CreatorData { creatorId = 1 } });
            Assert.Equal(new long[] { 1, 3, 5 }, byCreator.Result.Select(x => x.Id));

            var byState = await service.GetOverTimeRequestGrid(new RequestSearchDto { RequestActionStateId = 4 });
            Assert.Equal(new long[] { 4 }, byState.Result.Select(x => x.Id));

            // Page 2 of size 2 skips two rows and takes two, which gives 3 and 4. TotalCount still
            // counts all five.
            var secondPage = await service.GetOverTimeRequestGrid(new RequestSearchDto { PageNumber = 2, PageSize = 2 });
            Assert.Equal(5, secondPage.TotalCount);
            Assert.Equal(new long[] { 3, 4 }, secondPage.Result.Select(x => x.Id));
        }

        [Fact]
        public async Task HasRequest_CountsOnlyTheEmployeesOvertimeRequests()
        {
            Databases.Insert(_db.Branch, "RequestView", new { RequestId = 1, RequestTypeId = 3, EmployeeId = 7 });
            Databases.Insert(_db.Branch, "RequestView", new { RequestId = 2, RequestTypeId = 2, EmployeeId = 8 });
            var service = _db.Get<IOverTimeRequestAppService>();

            Task<bool?> HasRequest(int employeeId) => service.hasRequest(new OverTimeRequestPostData { RequestPostData = new RequestPostData { EmployeeId = employeeId } });

            Assert.True(await HasRequest(7));
            // Employee 8's only request has type 2, which is not overtime, and employee 9 has no
            // requests at all.
            Assert.False(await HasRequest(8));
            Assert.False(await HasRequest(9));
        }
    }
}
