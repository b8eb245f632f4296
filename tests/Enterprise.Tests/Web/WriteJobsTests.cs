/*
 * Runs the write endpoints of the entity controllers through the shared WebHost: create a record,
 * read it back, change it, and delete or close it. Nearly every code comes from a GUID fragment,
 * so repeated runs on the same database do not collide. Changes that send an If-Match header take
 * the ETag from a preceding read. Some rounds deserialize the read body into a dictionary, change
 * one value and send the whole body back. Warehouses and workers have no write endpoint, so two
 * helpers add them through BeasDbContext in a scope whose TenantProvider is set to the test
 * company. EngineWriteJobsTests builds its own StandInHost in each test instead of using the
 * shared host.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Others.Tenant;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.Web;

/// <summary>
/// The write jobs of the RENRIZA entity controllers through the host: a work order header, a resource and a QC
/// order, each written, read back, changed and ended (the engine's work order: EngineWriteJobsTests).
/// </summary>
[Collection(WebHostCollection.Name)]
public class WriteJobsTests(WebHost host)
{
    [Fact]
    public async Task WorkOrderHeaderKeepsTheItemGivenUntilItsFirstPositionNamesOne()
    {
        var client = await host.ManagerAsync();
        // A header takes the setup's default priority or the first one the company has.
        (await client.PostAsJsonAsync("/api/renriza/Priorities", new { PriorityId = "Std", Description = "Standard" })).Dispose();

        // The header names HEADERITEM, which no request here creates as an item. Its answer body
        // is a bare integer key, hence GetInt32 on the root.
        using var created = await client.PostAsJsonAsync("/api/renriza/WorkOrders/header", new { DocEntry = 0, Item = "HEADERITEM" });
        Assert.True(created.IsSuccessStatusCode, await created.Content.ReadAsStringAsync());
        var key = (await WebHost.JsonAsync(created)).GetInt32();
        var read = await WebHost.JsonAsync(await client.GetAsync($"/api/renriza/WorkOrders/{key}"));

        // A real item is made so the position below can name one.
        var item = "W" + Guid.NewGuid().ToString("N")[..12].ToUpperInvariant();
        (await client.PostAsJsonAsync("/api/renriza/Items", new { ItemCode = item, ItemName = "Position item" })).EnsureSuccessStatusCode();
        // A position sent without document entries; the header then takes its first position's item.
        using var position = await client.PostAsJsonAsync($"/api/renriza/WorkOrderPositions/{key}", new { DocEntry = key, LineNumber = 0, ItemCode = item, QuantityConsumption = 2m });
        // Re-read after the position so the change to Item can be compared with the first read.
        var after = await WebHost.JsonAsync(await client.GetAsync($"/api/renriza/WorkOrders/{key}"));

        Assert.Equal("HEADERITEM", read.GetProperty("Item").GetString());
        Assert.True(string.IsNullOrEmpty(read.GetProperty("CustomerId").GetString()));
        Assert.True(position.StatusCode == HttpStatusCode.Created, await position.Content.ReadAsStringAsync());
        // The position's item replaced the item the header was created with.
        Assert.Equal(item, after.GetProperty("Item").GetString());
    }

    [Fact]
    public async Task ResourceIsCreatedReadChangedAndDeleted()
    {
        var client = await host.ManagerAsync();
        // "R" plus 7 uppercase hex characters gives an 8-character resource code.
        var code = "R" + Guid.NewGuid().ToString("N")[..7].ToUpperInvariant();

        using var created = await client.PostAsJsonAsync("/api/renriza/Resources", new { Code = code, Description = "resource" });
        using var read = await client.GetAsync($"/api/renriza/Resources/{code}");
        // The change carries the read's ETag in If-Match; the null-forgiving operator assumes the
        // GET returned an ETag.
        using var change = new HttpRequestMessage(HttpMethod.Put, $"/api/renriza/Resources/{code}")
        {
            Content = JsonContent.Create(new { Code = code, Description = "changed resource", CapacityHoursPerDay = 8m })
        };
        change.Headers.IfMatch.Add(read.Headers.ETag!);
        using var changed = await client.SendAsync(change);
        // The list read uses an OData $filter, so rows arrive under a "value" array.
        var listed = await WebHost.JsonAsync(await client.GetAsync($"/api/renriza/Resources?$filter=Code eq '{code}'"));
        // 25 capacity hours per day is sent without If-Match, and the checks below expect it
        // rejected with 400.
        using var tooLong = await client.PutAsJsonAsync($"/api/renriza/Resources/{code}", new { Code = code, CapacityHoursPerDay = 25m });
        using var deleted = await client.DeleteAsync($"/api/renriza/Resources/{code}");

        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        Assert.Equal(HttpStatusCode.OK, changed.StatusCode);
        var row = Assert.Single(listed.GetProperty("value").EnumerateArray());
        Assert.Equal("changed resource", row.GetProperty("Description").GetString());
        Assert.Equal(8m, row.GetProperty("CapacityHoursPerDay").GetDecimal());
        Assert.Equal(HttpStatusCode.BadRequest, tooLong.StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, deleted.StatusCode);
        // Once deleted, a read by code answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/renriza/Resources/{code}")).StatusCode);
    }

    [Fact]
    public async Task ResourceDowntimeStartedWithoutReasonTextTakesTheReasonsDescription()
    {
        var client = await host.ManagerAsync();
        // One code serves as the resource, the interruption reason and the worker, all fresh for
        // this test.
        var code = "D" + Guid.NewGuid().ToString("N")[..7].ToUpperInvariant();
        // The worker is written directly because the downtime start names a personnel id.
        await AddWorkerAsync(host.Services, code);
        (await client.PostAsJsonAsync("/api/renriza/Resources", new { Code = code, Description = "resource" })).EnsureSuccessStatusCode();
        (await client.PostAsJsonAsync("/api/renriza/InterruptionReasons", new { ReasonId = code, Description = "Breakdown", Active = true })).EnsureSuccessStatusCode();

        // No reason text is sent, only the reason id, so ReasonInfo has to come from the reason's
        // Description "Breakdown".
        using var started = await client.PostAsJsonAsync($"/api/renriza/ResourceDowntimes/{code}/start", new { ReasonId = code, PersonnelId = code });

        Assert.True(started.IsSuccessStatusCode, await started.Content.ReadAsStringAsync());
        Assert.Equal("Breakdown", (await WebHost.JsonAsync(started)).GetProperty("ReasonInfo").GetString());
    }

    [Fact]
    public async Task QcOrderIsCreatedReadChangedAndDeleted()
    {
        var client = await host.ManagerAsync();
        // The item is batch-managed ("Y"), and the manual order below names batch LOT1.
        var item = "Q" + Guid.NewGuid().ToString("N")[..12].ToUpperInvariant();
        (await client.PostAsJsonAsync("/api/renriza/Items", new { ItemCode = item, ItemName = "QC item", ManageBatchNumbers = "Y" })).EnsureSuccessStatusCode();
        // A plan is created unreleased, with a measurement position after a template, and is released by changing it.
        using var template = await client.PostAsJsonAsync("/api/renriza/QcTemplates", new { Code = item, Description = "length" });
        // An empty CustomerId makes the plan apply to the item alone.
        using var plan = await client.PostAsJsonAsync("/api/renriza/QcInspectionPlans", new { ItemCode = item, CustomerId = "" });
        // The position points at the template through QualityStandardId, both under the item's
        // code.
        using var position = await client.PostAsJsonAsync("/api/renriza/QcInspectionPlanPositions", new { ItemCode = item, CustomerId = "", QualityStandardId = item, Description = "length" });
        // Release is a PUT setting QcReleased to 1 on the plan addressed by item only. It is
        // asserted before the order is made.
        using var released = await client.PutAsJsonAsync($"/api/renriza/QcInspectionPlans/by-key?itemCode={item}", new { ItemCode = item, CustomerId = "", QcReleased = 1 });
        Assert.True(released.IsSuccessStatusCode, await released.Content.ReadAsStringAsync());
        // The warehouse is added directly if missing, since no controller writes one.
        await EnsureWarehouseAsync("T_QCAPI");

        using var created = await client.PostAsJsonAsync("/api/renriza/QcOrders/manual", new { ItemCode = item, WhsCode = "T_QCAPI", DistNumber = "LOT1", Quantity = 3m });
        Assert.True(created.IsSuccessStatusCode, await created.Content.ReadAsStringAsync());
        // The by-doc-entry URL is kept and reused for the read, the re-read, the delete and the
        // 404 check.
        var key = $"/api/renriza/QcOrders/by-doc-entry?docEntry={(await WebHost.JsonAsync(created)).GetProperty("DocEntry").GetInt32()}";
        using var read = await client.GetAsync(key);
        // A dictionary keeps every field of the read so the change sends the whole order back. Its
        // values are JsonElement, hence the casts below.
        var order = JsonSerializer.Deserialize<Dictionary<string, object?>>(await read.Content.ReadAsStringAsync())!;
        order["QcInfo"] = "checked";
        // The order's own row has an empty node, so its key leaves the node out.
        using var changed = await client.PutAsJsonAsync($"/api/renriza/QcOrders/by-key?chargeId={order["ChargeId"]}&documentNumber={order["DocumentNumber"]}", order);
        var after = await WebHost.JsonAsync(await client.GetAsync(key));
        using var deleted = await client.DeleteAsync(key);

        Assert.Equal((HttpStatusCode.Created, HttpStatusCode.Created, HttpStatusCode.Created), (template.StatusCode, plan.StatusCode, position.StatusCode));
        Assert.Equal(HttpStatusCode.OK, read.StatusCode);
        // Item, batch, warehouse and quantity of the read match what the manual order was given.
        Assert.Equal((item, "LOT1", "T_QCAPI", 3m), (order["ItemCode"]!.ToString(), order["BatchNumber"]!.ToString(), order["OriginalWarehouse"]!.ToString(), ((JsonElement)order["Quantity"]!).GetDecimal()));
        Assert.True(changed.IsSuccessStatusCode, await changed.Content.ReadAsStringAsync());
        // The change set QcInfo and left the batch as it was.
        Assert.Equal(("checked", "LOT1"), (after.GetProperty("QcInfo").GetString(), after.GetProperty("BatchNumber").GetString()));
        Assert.Equal(HttpStatusCode.NoContent, deleted.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(key)).StatusCode);
    }

    /// <summary>A warehouse of the company (B1 keeps them; no controller writes one), its text fields blank as B1 leaves them.</summary>
    private async Task EnsureWarehouseAsync(string code)
    {
        using var scope = host.Services.CreateScope();
        // The override is set on the scope's TenantProvider before the context is taken from that
        // same scope.
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(WebHost.Company);
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        // Returns early when the code exists, so repeated runs reuse one warehouse instead of
        // inserting a duplicate key.
        if (await db.Warehouses.AnyAsync(w => w.WhsCode == code)) return;
        var warehouse = new WarehouseDB { WhsCode = code };
        // Reflection fills every writable string property still null with an empty string. The ??
        // keeps values already set, such as WhsCode.
        foreach (var field in typeof(WarehouseDB).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite))
            field.SetValue(warehouse, field.GetValue(warehouse) ?? "");
        db.Warehouses.Add(warehouse);
        await db.SaveChangesAsync();
    }

    /// <summary>A worker of the company (no controller writes one), its text fields blank.</summary>
    internal static async Task AddWorkerAsync(IServiceProvider services, string code)
    {
        // No existence check here, so each caller passes a fresh code. It is static and takes the
        // provider so EngineWriteJobsTests can pass its own host's services.
        using var scope = services.CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(WebHost.Company);
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        // Only the name and the active flag carry values; the other text fields are written empty.
        db.Personnel.Add(new BeasBusiness.Models.Personnel.PersonnelDB { PersId = code, Name1 = "Worker", Name2 = "", Name3 = "", KststId = "", PersgrpId = "", Shift1Id = "", StdRglId = "", Aktiv = 1 });
        await db.SaveChangesAsync();
    }

    [Fact]
    public async Task QcInspectionPlanWithoutCustomerIsAddressedByItsItemAlone()
    {
        var client = await host.ManagerAsync();
        var item = "W" + Guid.NewGuid().ToString("N")[..12].ToUpperInvariant();
        (await client.PostAsJsonAsync("/api/renriza/Items", new { ItemCode = item, ItemName = "Plan item" })).EnsureSuccessStatusCode();
        (await client.PostAsJsonAsync("/api/renriza/QcInspectionPlans", new { ItemCode = item, CustomerId = "" })).EnsureSuccessStatusCode();

        // With no customer, itemCode alone addresses the plan for read and delete.
        using var read = await client.GetAsync($"/api/renriza/QcInspectionPlans/by-key?itemCode={item}");
        // The proposal is asked for with warehouse 01 and quantity 1; only its 200 status is
        // checked.
        using var proposal = await client.GetAsync($"/api/renriza/QcOrders/manual/plan-proposal?itemCode={item}&whsCode=01&quantity=1");
        using var deleted = await client.DeleteAsync($"/api/renriza/QcInspectionPlans/by-key?itemCode={item}");

        Assert.Equal(HttpStatusCode.OK, read.StatusCode);
        Assert.Equal(HttpStatusCode.OK, proposal.StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, deleted.StatusCode);
    }

    [Fact]
    public async Task TheMrpMakeDefaultsWithoutAnItemAnswerTheSetupDefaults()
    {
        var client = await host.ManagerAsync();
        var defaults = await WebHost.JsonAsync(await client.GetAsync("/api/renriza/MrpProposals/make-defaults"));
        // Without an item, BinCode comes back as JSON null rather than being left out.
        Assert.Equal(JsonValueKind.Null, defaults.GetProperty("BinCode").ValueKind);
    }


    [Fact]
    public async Task MrpScenarioReadAndSavedBackKeepsItsPlanningEnd()
    {
        var client = await host.ManagerAsync();
        using var created = await client.PostAsJsonAsync("/api/renriza/MrpScenarios", new { Description = "horizon", BranchName = "", PlanningEndDays = 120 });
        var id = (await WebHost.JsonAsync(created)).GetProperty("Id").GetInt32();
        using var read = await client.GetAsync($"/api/renriza/MrpScenarios/{id}");
        // The whole read body is sent back, so only Description changes.
        var body = JsonSerializer.Deserialize<Dictionary<string, object?>>(await read.Content.ReadAsStringAsync())!;
        // The OData metadata property is removed before the body is sent back as an entity.
        body.Remove("@odata.context");
        body["Description"] = "horizon renamed";
        using var change = new HttpRequestMessage(HttpMethod.Put, $"/api/renriza/MrpScenarios/{id}") { Content = JsonContent.Create(body) };
        change.Headers.IfMatch.Add(read.Headers.ETag!);
        (await client.SendAsync(change)).EnsureSuccessStatusCode();
        // Re-read before the delete, which runs ahead of the assertion.
        var after = await WebHost.JsonAsync(await client.GetAsync($"/api/renriza/MrpScenarios/{id}"));
        (await client.DeleteAsync($"/api/renriza/MrpScenarios/{id}")).Dispose();

        // 120 planning-end days survive the read and write round trip.
        Assert.Equal(120, after.GetProperty("PlanningEndDays").GetInt32());
    }
    [Fact]
    public async Task WorkOrderIsFilledFromACalculatedPrecalculationWithoutItemCodesSent()
    {
        var client = await host.ManagerAsync();
        // "F" plus 10 hex characters is used for the made item, and that code plus "C" for its
        // bought part.
        var item = "F" + Guid.NewGuid().ToString("N")[..10].ToUpperInvariant();
        (await client.PostAsJsonAsync("/api/renriza/CalculationSchemas", new { Code = "PKWO", Description = "schema" })).Dispose();
        (await client.PostAsJsonAsync("/api/renriza/Priorities", new { PriorityId = "Std", Description = "Standard" })).Dispose();
        (await client.PostAsJsonAsync("/api/renriza/Items", new { ItemCode = item, ItemName = "made", ProcurementMethod = "M" })).EnsureSuccessStatusCode();
        (await client.PostAsJsonAsync("/api/renriza/Items", new { ItemCode = item + "C", ItemName = "part", ProcurementMethod = "B" })).EnsureSuccessStatusCode();
        (await client.PostAsJsonAsync("/api/renriza/ItemMaterials", new { ItemCode = item, PositionId = 10, IsActive = true, MaterialCode = item + "C",
            InputQuantity = 2m, StockQuantity = 2m, ConsumptionQuantity = 2m })).EnsureSuccessStatusCode();
        // The precalculation costs one piece of the item with schema PKWO. It is calculated before
        // the work order is filled from it.
        using var costing = await client.PostAsJsonAsync("/api/renriza/Precalculations", new { Id = 0, Description = "costing", ItemCode = item,
            SchemaId = "PKWO", BomItemCode = item, RoutingId = item, Quantity1 = 1m, UserFormulaTitles = Array.Empty<object>() });
        var id = (await WebHost.JsonAsync(costing)).GetProperty("Id").GetInt32();
        (await client.PostAsync($"/api/renriza/PrecalculationPositions/{id}/Calculate", null)).EnsureSuccessStatusCode();
        // A header for the made item gives the work order key to fill.
        using var header = await client.PostAsJsonAsync("/api/renriza/WorkOrders/header", new { DocEntry = 0, Item = item });
        var key = (await WebHost.JsonAsync(header)).GetInt32();

        // ItemCodes is left out: only the item codes the precalculation's lines carry count.
        using var filled = await client.PostAsJsonAsync($"/api/renriza/WorkOrders/{key}/from-calculation", new { PrecalculationId = id, Quantity = 3m });

        Assert.True(filled.IsSuccessStatusCode, await filled.Content.ReadAsStringAsync());
        // One BOM line matches the single material line posted for the item.
        Assert.Equal(1, (await WebHost.JsonAsync(filled)).GetProperty("BomLineCount").GetInt32());
    }
}

/// <summary>The work order the engine makes from its positions, through a host on the stand-ins.</summary>
[Collection(StandInHost.Collection)]
public class EngineWriteJobsTests
{
    [Fact]
    public async Task WorkOrderIsCreatedReadChangedItsPositionDeletedAndClosed()
    {
        // The engine (stubs/BeasEngine) writes the order; the stand-in hosts give it its own ports and time to start.
        await using var host = new StandInHost();
        // The client signs in against this test's own host, not the shared WebHost.
        using var client = await host.SignedInAsync();
        var item = "W" + Guid.NewGuid().ToString("N")[..12].ToUpperInvariant();
        (await client.PostAsJsonAsync("/api/renriza/Items", new { ItemCode = item, ItemName = "Work order item" })).EnsureSuccessStatusCode();

        // The engine takes the payload as sent, with its names as the program writes them (PascalCase).
        using var created = await client.PostAsJsonAsync("/api/renriza/WorkOrders",
            new { WorkorderPos = new[] { new { ItemCode = item, Quantity = 2m } } }, new JsonSerializerOptions());
        // An empty JsonSerializerOptions keeps the property names as written, PascalCase, instead
        // of the web camelCase default.
        Assert.True(created.IsSuccessStatusCode, await created.Content.ReadAsStringAsync());
        // The created key is read from a "value" property.
        var key = (await WebHost.JsonAsync(created)).GetProperty("value").GetInt32();
        // The planning pool is read before the change, delete and close, while position 10 still
        // exists.
        var pool = await StandInHost.OkJsonAsync(client.GetAsync("/api/views/planning-pool"));
        using var read = await client.GetAsync($"/api/renriza/WorkOrders/{key}");
        var order = JsonSerializer.Deserialize<Dictionary<string, object?>>(await read.Content.ReadAsStringAsync())!;
        // The OData metadata property is dropped before the order body is sent back.
        order.Remove("@odata.context");
        order["AdditionalText"] = "changed";

        // The change carries the read's ETag in If-Match.
        using var change = new HttpRequestMessage(HttpMethod.Put, $"/api/renriza/WorkOrders/{key}") { Content = JsonContent.Create(order) };
        change.Headers.IfMatch.Add(read.Headers.ETag!);
        using var changed = await client.SendAsync(change);
        // Position 10 is the single position the order was created with.
        using var positionDeleted = await client.DeleteAsync($"/api/renriza/WorkOrderPositions/{key}/10");
        // After the delete, a read of position 10 answers 404.
        using var positionGone = await client.GetAsync($"/api/renriza/WorkOrderPositions/{key}/10");
        using var closed = await client.PostAsync($"/api/renriza/WorkOrders/{key}/close", null);
        var after = await WebHost.JsonAsync(await client.GetAsync($"/api/renriza/WorkOrders/{key}"));

        Assert.Equal(item, order["Item"]!.ToString());
        // Without a delivery date the engine schedules the position on the order's date, so the planning pool shows it.
        Assert.Contains(StandInHost.Prop(pool, "Positions").EnumerateArray(), p => StandInHost.Prop(p, "DocEntry").GetInt32() == key
            && StandInHost.Prop(p, "Position").GetInt32() == 10 && StandInHost.Prop(p, "StartDate").GetString() == DateTime.Today.ToString("yyyy-MM-dd"));
        // The change, position delete and close each succeeded, and the final read shows the
        // changed text and Closed true.
        Assert.True(changed.IsSuccessStatusCode, await changed.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.NoContent, positionDeleted.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, positionGone.StatusCode);
        Assert.True(closed.IsSuccessStatusCode, await closed.Content.ReadAsStringAsync());
        Assert.Equal("changed", after.GetProperty("AdditionalText").GetString());
        Assert.True(after.GetProperty("Closed").GetBoolean());
    }

    [Fact]
    public async Task TimeReceiptBookedInPiecesLowersTheOperationsOpenQuantity()
    {
        await using var host = new StandInHost();
        using var client = await host.SignedInAsync();
        // One fresh code serves as worker, item, resource and operation.
        var code = "T" + Guid.NewGuid().ToString("N")[..7].ToUpperInvariant();
        // The worker is added through the helper in WriteJobsTests using this host's services.
        await WriteJobsTests.AddWorkerAsync(host.Services, code);
        (await client.PostAsJsonAsync("/api/renriza/Items", new { ItemCode = code, ItemName = "made" })).EnsureSuccessStatusCode();
        (await client.PostAsJsonAsync("/api/renriza/Resources", new { Code = code, Description = "resource" })).EnsureSuccessStatusCode();
        (await client.PostAsJsonAsync("/api/renriza/Operations", new { Code = code, Description = "op", ResourceId = code })).EnsureSuccessStatusCode();
        // The header answer is a bare integer key.
        var key = (await WebHost.JsonAsync(await client.PostAsJsonAsync("/api/renriza/WorkOrders/header", new { DocEntry = 0, Item = code }))).GetInt32();
        (await client.PostAsJsonAsync($"/api/renriza/WorkOrderPositions/{key}", new { DocEntry = key, LineNumber = 0, ItemCode = code, QuantityConsumption = 2m, AllowChanges = true })).EnsureSuccessStatusCode();
        (await client.PostAsJsonAsync("/api/renriza/WorkOrderRoutings", new { DocEntry = key, LineNumber = 10, PosId = 10, ResourceId = code, OperationCode = code })).EnsureSuccessStatusCode();

        // Booked in pieces only: the engine keeps the quantity in the receipt unit too, which the open quantity reads first.
        using var booked = await client.PostAsJsonAsync("/api/renriza/TimeReceipts", new { DocEntry = key, LineNumber = 10, LineNumber2 = 10, PersonnelId = code,
            StartDateTime = "2026-01-05T08:00:00Z", EndDateTime = "2026-01-05T09:00:00Z", Duration = 60m, QuantityGood = 1m });
        var defaults = await WebHost.JsonAsync(await client.GetAsync($"/api/renriza/TimeReceipts/defaults?docEntry={key}&lineNumber=10&lineNumber2=10"));

        Assert.Equal(HttpStatusCode.Created, booked.StatusCode);
        // Position consumption 2 minus 1 good piece booked leaves an open quantity of 1.
        Assert.Equal(1m, defaults.GetProperty("OpenQuantity").GetDecimal());
    }
}
