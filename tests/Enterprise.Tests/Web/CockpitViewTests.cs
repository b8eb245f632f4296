/*
 * Reads the cockpit view endpoints through a client signed in as manager and checks them against
 * rows the tests write. WriteAsync puts work orders, bookings, resources and downtimes directly
 * into WebHost.Company through the program's BeasDbContext. Nothing is rolled back, so keys are
 * random and counts are asserted as the difference between a read before the writes and a read
 * after. Prop looks up answer fields regardless of case.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Others.Tenant;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.Web;

/// <summary>
/// The cockpit view (api/views/cockpit) over two work orders, read through the API: its statuses and
/// KPIs are counted from the company's work orders.
/// </summary>
[Collection(WebHostCollection.Name)]
public class CockpitViewTests(WebHost host)
{
    [Fact]
    public async Task CockpitCountsTwoNewWorkOrdersOneLateOneClosedAndTheirScheduleAdherence()
    {
        var client = await host.ManagerAsync();
        async Task<JsonElement> Get(string path)
        {
            // A failed read reports its path, status code and body.
            using var response = await client.GetAsync("/api/views/cockpit/" + path);
            Assert.True(response.IsSuccessStatusCode, $"{path}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
            return await WebHost.JsonAsync(response);
        }
        // The work order header endpoint cannot make an order on the stand-in yet (BEAS_FTHAUPT.ItemCode
        // is NOT NULL there and the header leaves it empty), so the orders are written through the
        // program's own DbContext; closing one goes through the API.
        async Task<int> Create(DateTime delivery)
        {
            // DocEntry is random in 800000–898999. The order was placed and started 10 days ago
            // and is not closed.
            var order = new WorkOrderDB
            {
                DocEntry = 800_000 + Random.Shared.Next(99_000), OrderDate = DateTime.Today.AddDays(-10),
                StartDate = DateTime.Today.AddDays(-10), DeliveryDate = delivery, CreateDate = DateTime.Now, Closed = false
            };
            await WriteAsync(order);
            return order.DocEntry;
        }
        static int Count(JsonElement statuses, string name) => Prop(statuses, name).GetInt32();
        static decimal Rate(JsonElement kpis) => Prop(Prop(kpis, "ScheduleAdherence"), "Last7Days").GetDecimal();

        // The company already holds other orders, so these snapshots let the test assert only the
        // differences.
        var before = await Get("production-statuses");
        var kpisBefore = await Get("kpis");
        // This order was due 3 days ago and stays open.
        await Create(DateTime.Today.AddDays(-3));
        // This order was due yesterday; the POST with force=true then closes it through the API.
        var closed = await Create(DateTime.Today.AddDays(-1));
        using var closing = await client.PostAsync($"/api/renriza/WorkOrders/{closed}/close?force=true", null);
        var after = await Get("production-statuses");
        var kpisAfter = await Get("kpis");

        Assert.True(closing.IsSuccessStatusCode, await closing.Content.ReadAsStringAsync());
        // Both orders count as new, the closed one as finished today and the open one as delayed,
        // while Total rises by 1.
        Assert.Equal(2, Count(after, "New") - Count(before, "New"));
        Assert.Equal(1, Count(after, "Total") - Count(before, "Total"));
        Assert.Equal(1, Count(after, "Delayed") - Count(before, "Delayed"));
        Assert.Equal(1, Count(after, "FinishedToday") - Count(before, "FinishedToday"));
        // The open order is 3 days past delivery, so the largest delay is at least 3.
        Assert.True(Prop(after, "MaxDelayDays").GetInt32() >= 3);
        // Both were due in the last seven days and neither was closed by its delivery date, so the
        // share of orders done on time can only fall (or stay at 0).
        var rate = Rate(kpisAfter);
        Assert.InRange(rate, 0m, 100m);
        // The rate must fall, unless it was already 0 and stays there; the message shows both
        // values.
        Assert.True(rate <= Rate(kpisBefore) && (rate < Rate(kpisBefore) || rate == 0m), $"{Rate(kpisBefore)} -> {rate}");
    }

    [Fact]
    public async Task ResourceStatusOfAResourceWithoutBookingsIsWaitingAndAnEmptyProgressionHasNoRows()
    {
        var client = await host.ManagerAsync();
        // An unknown resource asked for status W still answers with status W.
        var waiting = await WebHost.JsonAsync(await client.GetAsync("/api/views/cockpit/resource-status-info?statusCode=W&resourceId=NO-SUCH-RES"));
        var progression = await WebHost.JsonAsync(await client.GetAsync("/api/views/cockpit/wo-operation-progression-info?progressionId=0&woId=1&woPosId=1&woOperationId=1"));
        // For status P the same unknown resource gets 404.
        using var production = await client.GetAsync("/api/views/cockpit/resource-status-info?statusCode=P&resourceId=NO-SUCH-RES");

        Assert.Equal("W", Prop(waiting, "StatusCode").GetString());
        Assert.Equal(0, Prop(progression, "Total").GetInt32());
        Assert.Equal(HttpStatusCode.NotFound, production.StatusCode);
    }

    [Fact]
    public async Task AResourceWithOnlyAClosedPastInterruptionShowsNoInterruptionDetails()
    {
        var client = await host.ManagerAsync();
        var resource = "CKI" + Random.Shared.Next(99_000);
        // The person exists, and the downtime ran from 3 to 2 days ago, so it is over.
        await WriteAsync(
            new PersonnelDB { PersId = resource, DisplayName = "Past interrupter" },
            new ResourceDowntimeDB { ResourceCode = resource, InternalNumber = 1, StatusId = 1, PersonnelId = resource, ReasonId = "OLD",
                DateFrom = DateTime.Today.AddDays(-3), DateTo = DateTime.Today.AddDays(-2) });

        var info = await WebHost.JsonAsync(await client.GetAsync($"/api/views/cockpit/resource-status-info?statusCode=I&resourceId={resource}"));

        Assert.Equal(("I", "", ""), (Prop(info, "StatusCode").GetString(), Prop(info, "Employee").GetString(), Prop(info, "InterruptionID").GetString()));
    }

    [Fact]
    public async Task CockpitGridsReturnOnePageAndCountEveryRow()
    {
        var client = await host.ManagerAsync();
        foreach (var grid in new[] { "resources", "workorders", "material-requirements" })
        {
            // Each grid gets page 1, two rows per page and no sort.
            using var response = await client.PostAsJsonAsync("/api/views/cockpit/" + grid, new { Page = 1, MaxToShow = 2, Sort = Array.Empty<object>() });
            Assert.True(response.IsSuccessStatusCode, $"{grid}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
            var page = await WebHost.JsonAsync(response);
            var rows = Prop(page, "Results").GetArrayLength();
            Assert.InRange(rows, 0, 2);
            // TotalCount counts every matching row, not just the page, so it is never below the
            // page's row count.
            Assert.True(Prop(page, "TotalCount").GetInt32() >= rows, grid);
        }
        // A status filter compares each resource's status with the filter's value: a resource without bookings is waiting.
        var resource = "CKW" + Random.Shared.Next(99_000);
        // The new resource has no bookings, so its status is W.
        await WriteAsync(new ResourceDB { Code = resource, Description = "Idle machine" });
        // Filters are selector/value objects with an optional strategy; the id filter narrows the
        // count to this one resource.
        using var waiting = await client.PostAsJsonAsync("/api/views/cockpit/resources", new { Page = 1, MaxToShow = 2, Sort = Array.Empty<object>(),
            Filter = new object[] { new { selector = "status", value = "W", strategy = "equals" }, new { selector = "id", value = resource } } });
        Assert.Equal(1, Prop(await WebHost.JsonAsync(waiting), "TotalCount").GetInt32());
    }

    [Fact]
    public async Task AResourceBookedOnAnOperationShowsItsProductionAndTheOperationsOpenBooking()
    {
        var client = await host.ManagerAsync();
        var docEntry = 700_000 + Random.Shared.Next(99_000);
        var resource = "CKR" + docEntry;
        // The time receipt books person CKP1 on the resource for operation 10 of position 1 from 6
        // am today.
        await WriteAsync(
            new WorkOrderDB { DocEntry = docEntry, DeliveryDate = DateTime.Today.AddDays(5), CreateDate = DateTime.Now },
            new WorkOrderPositionDB { DocEntry = docEntry, LineNumber = 1, ItemCode = "CK-ITEM", ItemName = "Cockpit item", QuantityPlanned = 1m },
            new WorkOrderTimeReceiptDB { ReceiptId = docEntry, DocEntry = docEntry, LineNumber = 1, PosId = 10, PersId = "CKP1", ResourceId = resource, StartDate = DateTime.Today.AddHours(6) });

        var production = await WebHost.JsonAsync(await client.GetAsync($"/api/views/cockpit/resource-status-info?statusCode=P&resourceId={resource}"));
        var progression = await WebHost.JsonAsync(await client.GetAsync(
            $"/api/views/cockpit/wo-operation-progression-info?progressionId=2&woId={docEntry}&woPosId=1&woOperationId=10"));

        // Item joins code and name with " - ", and WOOperation joins order, position and operation
        // with "/".
        Assert.Equal("CK-ITEM - Cockpit item", Prop(production, "Item").GetString());
        Assert.Equal($"{docEntry}/1/10", Prop(production, "WOOperation").GetString());
        Assert.Equal("CKP1", Prop(production, "Employee").GetString());
        // progressionId 2 lists the operation's open bookings, and the one receipt is its only
        // row.
        Assert.Equal(1, Prop(progression, "Total").GetInt32());
        Assert.Equal(resource, Prop(Prop(progression, "Results")[0], "Resource").GetString());
    }

    /// <summary>
    /// Writes rows through the program's own DbContext; text columns left unset hold "" (the stand-in
    /// keeps them NOT NULL).
    /// </summary>
    private async Task WriteAsync(params object[] rows)
    {
        // The override is set before BeasDbContext is resolved from the same scope. Scope and
        // context live only for this call.
        using var scope = host.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(WebHost.Company);
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        foreach (var row in rows)
        {
            // Each writable string property is written back: a null one as "", any other
            // unchanged.
            foreach (var text in row.GetType().GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite))
                text.SetValue(row, text.GetValue(row) ?? "");
            db.Add(row);
        }
        // One SaveChangesAsync stores all rows of the call together.
        await db.SaveChangesAsync();
    }

    /// <summary>A property of the view's answer, whatever the casing the host writes.</summary>
    private static JsonElement Prop(JsonElement element, string name) =>
        element.EnumerateObject().First(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).Value;
}
