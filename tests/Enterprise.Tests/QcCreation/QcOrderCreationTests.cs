/*
 * Creates QC orders through the web host, both over HTTP and through the creation repository, for
 * an item set up per test: one batch of 4 in warehouse T_QCCW and, when asked for, a released
 * inspection plan with two positions. The service commits its own transaction, so WithBatchAsync
 * cannot roll back; it deletes the item's rows before seeding and again after the test. The tests
 * check one successful creation from a batch and the refusals for a second open order, a missing
 * plan, a quantity above stock, and a manual order with quantity zero.
 */
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Net.Http.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcOrder.QcOrderCreation;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.Entities;
using Enterprise.Tests.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.QcCreation;

/// <summary>
/// QC order creation through the host Program.cs builds, on the demo company of the stand-ins. The
/// service opens its own serializable transaction, so the test rows are committed and removed again.
/// </summary>
[Collection(WebHostCollection.Name)]
public class QcOrderCreationTests(WebHost host)
{
    /// <summary>
    /// All seeded batch stock sits in this warehouse, and every request names it.
    /// </summary>
    private const string Warehouse = "T_QCCW";

    [Fact]
    public async Task Creating_from_a_batch_writes_the_order_its_sample_and_its_lines()
    {
        // Each test has its own item code and batch AbsEntry, so the committed rows of one test
        // never meet another's.
        await WithBatchAsync("T_QCC1", 991101, withPlan: true, async db =>
        {
            // The client is signed in as the manager user and sends the request through the host's
            // routing, authentication and controller.
            var client = await host.ManagerAsync();

            using var response = await client.PostAsJsonAsync("/api/renriza/QcOrders/from-batch",
                new { ItemCode = "T_QCC1", DistNumber = "T_LOT", WhsCode = Warehouse });

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var result = await WebHost.JsonAsync(response);
            var chargeId = result.GetProperty("ChargeId").GetString();
            Assert.Equal("T_QCC1", result.GetProperty("InspectionOrder").GetString());
            // One sample, and one line for each of the plan's two positions.
            Assert.Equal((1, 2), (result.GetProperty("SampleCount").GetInt32(), result.GetProperty("LineCount").GetInt32()));
            var order = await db.QcOrders.AsNoTracking().SingleAsync(o => o.ChargeId == chargeId);
            // The request gives no quantity, and the order takes the whole batch stock of 4.
            Assert.Equal(("T_LOT", Warehouse, 4m, "C"), (order.BatchNumber, order.OriginalWarehouse, order.Quantity, order.Type));
            Assert.Equal(2, await db.QcOrderLines.CountAsync(l => l.ChargeId == chargeId && l.NodeId == "1"));
        });
    }

    [Fact]
    public async Task A_second_order_for_a_batch_with_an_open_order_is_refused()
    {
        await WithBatchAsync("T_QCC2", 991111, withPlan: true, async _ =>
        {
            // The first call succeeds and leaves an open order for the batch; the identical second
            // call must then be refused.
            await ServiceAsync(s => s.CreateFromBatchAsync(Request("T_QCC2"), "manager"));

            var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => ServiceAsync(s => s.CreateFromBatchAsync(Request("T_QCC2"), "manager")));
            Assert.Contains("already has an open QC order", refused.Message);
        });
    }

    [Fact]
    public async Task An_item_without_a_released_plan_gets_no_order()
    {
        await WithBatchAsync("T_QCC3", 991121, withPlan: false, async db =>
        {
            var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => ServiceAsync(s => s.CreateFromBatchAsync(Request("T_QCC3"), "manager")));

            Assert.Contains("No released inspection plan", refused.Message);
            // The refusal happens before anything is written: no order exists for the item
            // afterwards.
            Assert.False(await db.QcOrders.AnyAsync(o => o.ItemCode == "T_QCC3"));
        });
    }

    [Fact]
    public async Task A_quantity_above_the_batch_stock_is_refused()
    {
        await WithBatchAsync("T_QCC4", 991131, withPlan: true, async _ =>
        {
            var request = Request("T_QCC4");
            // 5 exceeds the batch stock of 4, and the message must quote that stock.
            request.Quantity = 5;

            var refused = await Assert.ThrowsAsync<ValidationException>(() => ServiceAsync(s => s.CreateFromBatchAsync(request, "manager")));
            Assert.Contains("at most the batch's stock (4", refused.Message);
        });
    }

    [Fact]
    public async Task A_manual_order_without_a_positive_quantity_is_refused()
    {
        // No rows are seeded for this test; it only expects a ValidationException for a quantity
        // of 0.
        var request = new QcOrderManualRequestDto { ItemCode = "T_QCC5", WhsCode = Warehouse, Quantity = 0 };

        await Assert.ThrowsAsync<ValidationException>(() => ServiceAsync(s => s.CreateManualAsync(request, "manager")));
    }

    /// <summary>
    /// A request without a quantity, which the tests treat as the whole batch.
    /// </summary>
    private static QcOrderFromBatchRequestDto Request(string item) => new() { ItemCode = item, DistNumber = "T_LOT", WhsCode = Warehouse };

    /// <summary>The creation service as the controller gets it: from a request scope of the host.</summary>
    private async Task<T> ServiceAsync<T>(Func<IQcOrderCreationRepository, Task<T>> call)
    {
        // Each call gets a fresh request scope, so two calls in one test never share a context.
        using var scope = Scope();
        return await call(scope.ServiceProvider.GetRequiredService<IQcOrderCreationRepository>());
    }

    private IServiceScope Scope()
    {
        var scope = host.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(WebHost.Company);
        return scope;
    }

    /// <summary>
    /// An item with one batch of 4 in the test warehouse and, with <paramref name="withPlan"/>, a
    /// released plan of its own with two measurement positions; all of it and the orders made for
    /// it are removed afterwards.
    /// </summary>
    private async Task WithBatchAsync(string item, int absEntry, bool withPlan, Func<BeasDbContext, Task> body)
    {
        // The seeding and cleanup scope stays open across the body, which receives its context for
        // checks.
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        // Rows left by an earlier run that stopped before cleanup are removed first, so the
        // inserts below do not hit duplicate keys.
        await RemoveAsync(db, item);
        db.Items.Add(new ItemDB { ItemCode = item, ItemName = "qc creation item" });
        db.BatchNumbers.Add(new BatchNumberDB { AbsEntry = absEntry, ItemCode = item, SysNumber = 1, DistNumber = "T_LOT" });
        db.BatchNumberWarehouses.Add(new BatchNumberWarehouseDB { AbsEntry = absEntry, ItemCode = item, SysNumber = 1, WhsCode = Warehouse, Quantity = 4 });
        if (withPlan)
        {
            db.QcInspectionPlans.Add(new QcInspectionPlanDB { ItemCode = item, CustomerId = "", QcReleased = 1 });
            db.QcInspectionPlanPositions.AddRange(
                new QcInspectionPlanPositionDB { ItemCode = item, CustomerId = "", PositionId = 1, Description = "length" },
                new QcInspectionPlanPositionDB { ItemCode = item, CustomerId = "", PositionId = 2, Description = "width" });
        }
        await db.SaveChangesAsync();
        try
        {
            await body(db);
        }
        finally
        {
            // The bulk deletes below bypass the change tracker, so the tracked entities are
            // detached first rather than left pointing at deleted rows.
            db.ChangeTracker.Clear();
            await RemoveAsync(db, item);
        }
    }

    private static async Task RemoveAsync(BeasDbContext db, string item)
    {
        // Lines and measurements are found by the ChargeId of the item's orders, so those ids are
        // gathered first. Deletion then goes from dependent rows to the rows they refer to, ending
        // with the item.
        var chargeIds = await db.QcOrders.Where(o => o.ItemCode == item).Select(o => o.ChargeId).ToListAsync();
        await db.QcOrderLines.Where(l => chargeIds.Contains(l.ChargeId)).ExecuteDeleteAsync();
        await db.QcOrderMeasurements.Where(m => chargeIds.Contains(m.ChargeId)).ExecuteDeleteAsync();
        await db.QcOrders.Where(o => o.ItemCode == item).ExecuteDeleteAsync();
        await db.QcInspectionPlanPositions.Where(p => p.ItemCode == item).ExecuteDeleteAsync();
        await db.QcInspectionPlans.Where(p => p.ItemCode == item).ExecuteDeleteAsync();
        await db.BatchNumberWarehouses.Where(b => b.ItemCode == item).ExecuteDeleteAsync();
        await db.BatchNumbers.Where(b => b.ItemCode == item).ExecuteDeleteAsync();
        await db.Items.Where(i => i.ItemCode == item).ExecuteDeleteAsync();
    }
}
