/*
 * Tests maintenance plans on a maintenance object created for each test. WithObjectAsync builds a
 * StandInHost and a company-scoped service scope, creates the object through
 * IInternalMaintenancesRepository, and hands the test its MaintenanceNumber. Afterwards it deletes
 * the object's plans, history and change logs. The tests write through
 * IMaintenancePlansRepository, through IMaintenanceHistoriesRepository or through the OData
 * endpoint. They check results on BeasDbContext, where the stored row shows what the service
 * filled in or changed.
 */
using System.Net;
using System.Net.Http.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.Maintenance.InternalMaintenance;
using BeasBusiness.Models.Maintenance.MaintenanceHistory;
using BeasBusiness.Models.Maintenance.MaintenancePlan;
using BeasBusiness.Models.ServiceCall;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.Entities;
using Enterprise.Tests.Outbound;
using Enterprise.Tests.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.TimeAndMaintenance;

/// <summary>Maintenance plans and their history through the services as the web API registers them.</summary>
[Collection(StandInHost.Collection)]
public class MaintenancePlanTests
{
    [Fact]
    public async Task A_plan_created_for_an_object_stores_its_create_modes_and_counters_with_the_defaults_filled_in()
    {
        // Each test uses its own object id, and cleanup deletes by that id, so a test removes only
        // its own rows.
        await WithObjectAsync("TM.MTC.1", async (host, scope, number) =>
        {
            var plans = scope.ServiceProvider.GetRequiredService<IMaintenancePlansRepository>();
            // The padded id " P1 " and the automatic service-call mode are sent on purpose. The
            // stored row below shows the id trimmed to "P1" and the mode turned to No.
            var created = await plans.CreateAsync(new MaintenancePlanDto
            {
                MaintenanceNumber = number, PlanId = " P1 ", WorkOrderCreateMode = MaintenancePlanCreateModes.Automatic,
                WorkOrderItemCode = "MTC-ITEM", WorkOrderType = "M", ServiceCallCreateMode = MaintenancePlanCreateModes.Automatic,
                EveryPieces = 100m, MaxDays = 30
            }, "manager");
            // The plan is read back through the entity set's own query, with all its columns.
            Assert.Equal("MTC-ITEM", created.WorkOrderItemCode);
            Assert.Equal(0, created.OrderCount);
            using var client = await host.SignedInAsync();
            // Filtering on MaintenanceNumber limits the list to this object's plans, so exactly
            // one row is expected.
            var listed = await StandInHost.OkJsonAsync(client.GetAsync($"/api/renriza/MaintenancePlans?$filter=MaintenanceNumber eq {number}"));
            Assert.Equal("MTC-ITEM", StandInHost.Prop(Assert.Single(StandInHost.Prop(listed, "value").EnumerateArray()), "WorkOrderItemCode").GetString());

            var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
            var stored = await db.MaintenancePlans.AsNoTracking().SingleAsync(p => p.MaintenanceNumber == number);
            Assert.Equal("P1", stored.PlanId);
            Assert.Equal(MaintenancePlanCreateModes.Automatic, stored.WorkOrderCreateMode);
            Assert.Equal("MTC-ITEM", stored.WorkOrderItemCode);
            // An object with no business partner can raise no service calls: the mode is turned off.
            Assert.Equal(MaintenancePlanCreateModes.No, stored.ServiceCallCreateMode);
            Assert.Equal(100m, stored.EveryPieces);
            Assert.Equal(30, stored.MaxDays);
            // No StartDate was sent, so today's date was filled in.
            Assert.Equal(DateTime.Today, stored.StartDate);
        });
    }

    [Fact]
    public async Task A_plan_posted_to_the_entity_set_answers_201_with_its_own_address()
    {
        await WithObjectAsync("TM.MTC.4", async (host, scope, number) =>
        {
            using var client = await host.SignedInAsync();
            using var response = await client.PostAsJsonAsync("/api/renriza/MaintenancePlans", new { MaintenanceNumber = number, PlanId = "P1" });
            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            // The Location path carries both key parts. For object 42 it would be
            // /api/renriza/MaintenancePlans/42/P1.
            Assert.Equal($"/api/renriza/MaintenancePlans/{number}/P1", response.Headers.Location!.AbsolutePath);
        });
    }

    [Fact]
    public async Task A_plan_that_creates_work_orders_needs_their_item_and_type_and_a_mode_in_range()
    {
        await WithObjectAsync("TM.MTC.2", async (host, scope, number) =>
        {
            var plans = scope.ServiceProvider.GetRequiredService<IMaintenancePlansRepository>();
            // Manual mode with neither item nor type yields one field error for each. The field
            // names are sorted before comparing, so their order in Errors does not matter.
            var missing = await Assert.ThrowsAsync<FieldValidationException>(() => plans.CreateAsync(
                new MaintenancePlanDto { MaintenanceNumber = number, PlanId = "P1", WorkOrderCreateMode = MaintenancePlanCreateModes.Manual }, "manager"));
            Assert.Equal(new[] { "WorkOrderItemCode", "WorkOrderType" }, missing.Errors.Select(e => e.Field).Order());

            // ActivityCreateMode 3 gives exactly one error, with the Range rule.
            var range = await Assert.ThrowsAsync<FieldValidationException>(() => plans.CreateAsync(
                new MaintenancePlanDto { MaintenanceNumber = number, PlanId = "P1", ActivityCreateMode = 3 }, "manager"));
            Assert.Equal(FieldRule.Range, Assert.Single(range.Errors).Rule);
            Assert.False(await scope.ServiceProvider.GetRequiredService<BeasDbContext>().MaintenancePlans.AnyAsync(p => p.MaintenanceNumber == number));
        });
    }

    [Fact]
    public async Task The_history_lists_the_service_calls_the_plan_raised_with_their_subject()
    {
        await WithObjectAsync("TM.MTC.3", async (host, scope, number) =>
        {
            var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
            // The transaction is never committed. The service call and history rows are rolled
            // back when it is disposed at the end of the lambda, before the cleanup runs.
            await using var tx = await db.Database.BeginTransactionAsync();
            // The call id is drawn from 990000 to 998999.
            var call = 990_000 + Random.Shared.Next(9_000);
            db.ServiceCalls.Add(new ServiceCallDB { CallId = call, Subject = "replace belt", CustomerCode = "C1" });
            db.MaintenanceHistories.Add(new MaintenanceHistoryDB
            {
                MaintenanceNumber = number, HistoryCounter = 101, PlanId = "P1",
                HistoryType = MaintenanceHistoryTypes.ServiceCallCreated, DocumentNumber = call
            });
            // A second history row, of another type, points at the same call. The single result
            // below shows that only the service-call entry is listed.
            db.MaintenanceHistories.Add(new MaintenanceHistoryDB
            {
                MaintenanceNumber = number, HistoryCounter = 102, PlanId = "P1",
                HistoryType = MaintenanceHistoryTypes.ActivityCreated, DocumentNumber = call
            });
            await db.SaveChangesAsync();

            // Resolved from the scope whose context holds the uncommitted rows, which the result
            // must include.
            var calls = await scope.ServiceProvider.GetRequiredService<IMaintenanceHistoriesRepository>().GetServiceCallsAsync(number, "P1");

            var listed = Assert.Single(calls);
            Assert.Equal(call, listed.CallId);
            Assert.Equal("replace belt", listed.Subject);
            Assert.Equal("P1", listed.PlanId);
        });
    }

    /// <summary>A maintenance object made through its own service; it and all it gathered are removed afterwards.</summary>
    private static async Task WithObjectAsync(string id, Func<StandInHost, IServiceScope, int, Task> work)
    {
        // Each call gets its own host and scope. The tenant override points the scope's services
        // at the StandIns company.
        await using var host = new StandInHost();
        using var scope = host.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(StandIns.Company);
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        try
        {
            var created = await scope.ServiceProvider.GetRequiredService<IInternalMaintenancesRepository>()
                .CreateAsync(new InternalMaintenanceDto { MaintenanceId = id, Description = "maintenance test" }, "manager");
            await work(host, scope, created.MaintenanceNumber);
        }
        finally
        {
            // Drops whatever a failed test left tracked, so nothing pending stays in this context
            // during the deletes.
            db.ChangeTracker.Clear();
            // Every object with this id is removed, including one left by an earlier run that
            // stopped before its cleanup.
            foreach (var number in await db.MaintenanceObjects.Where(x => x.MaintenanceId == id).Select(x => x.MaintenanceNumber).ToListAsync())
            {
                var key = number.ToString();
                // Change logs match on type "mtc" and the number as text. Logs, plans and history
                // go before the object row itself.
                await db.ChangeLogs.Where(x => x.Type == "mtc" && x.Identifier1 == key).ExecuteDeleteAsync();
                await db.MaintenancePlans.Where(x => x.MaintenanceNumber == number).ExecuteDeleteAsync();
                await db.MaintenanceHistories.Where(x => x.MaintenanceNumber == number).ExecuteDeleteAsync();
                await db.MaintenanceObjects.Where(x => x.MaintenanceNumber == number).ExecuteDeleteAsync();
            }
        }
    }
}
