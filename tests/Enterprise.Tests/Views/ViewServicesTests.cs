/*
 * Runs the view repositories for batch tracing, the WO status grid, MRP current income, external
 * production and APS orders as the DI container resolves them, against rows each test writes
 * itself. Company opens a scope pinned to StandIns.Company and returns its BeasDbContext. Each
 * test opens a transaction on that context and writes through EF entities padded by Blank or
 * through parameterised SQL. It then resolves the repository from the same scope, so the
 * repository runs under that tenant. Keys are built from Run, which keeps them apart from the
 * company's own rows.
 */
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.ApsScenario;
using BeasBusiness.Models.BatchTracing;
using BeasBusiness.Models.ExternalProduction;
using BeasBusiness.Models.PurchaseOrder;
using BeasBusiness.Models.WoStatus;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.Views;
using Enterprise.Tests.Outbound;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.Views;

/// <summary>
/// The view services as the web API's DI joins them, on the stand-in company with data each test writes inside a
/// transaction that is rolled back at the end.
/// </summary>
public class ViewServicesTests(OutboundFactory factory) : IClassFixture<OutboundFactory>
{
    /// <summary>
    /// Drawn once, between 100000 and 899999, and shared by all tests of the class; the rollbacks
    /// keep them from seeing each other's rows. It also appears in item codes such as VP123456 and
    /// VC123456.
    /// </summary>
    private static readonly int Run = Random.Shared.Next(100_000, 900_000);

    /// <summary>
    /// The caller owns the returned scope and must dispose it. The tenant override is set on the
    /// scope's TenantProvider before BeasDbContext is resolved from that same scope.
    /// </summary>
    private (IServiceScope Scope, BeasDbContext Db) Company()
    {
        var scope = factory.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(StandIns.Company);
        return (scope, scope.ServiceProvider.GetRequiredService<BeasDbContext>());
    }

    /// <summary>The company's text columns take no nulls: the ones a test leaves unset are written empty.</summary>
    private static T Blank<T>(T row)
    {
        // Only writable string properties that are still null are touched, so a value a test set,
        // even "", stays. The same instance is returned so the call can wrap an entity inside Add.
        foreach (var p in typeof(T).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite && p.GetValue(row) is null))
            p.SetValue(row, "");
        return row;
    }

    /// <summary>A product batch made from a component batch (issued on document 'issue'), and a link back that would loop.</summary>
    private static async Task WriteBatchRouteAsync(BeasDbContext db, string product, string component, int issue)
    {
        // ExecuteSqlAsync takes the interpolated string as a FormattableString, so {Run},
        // {product} and {component} go in as SQL parameters. The product's batch PB1 gets key Run
        // and the component's CB1 gets Run + 1, each with system number 1.
        await db.Database.ExecuteSqlAsync($"""INSERT INTO "OBTN" ("AbsEntry","ItemCode","SysNumber","DistNumber") VALUES ({Run}, {product}, 1, 'PB1'), ({Run + 1}, {component}, 1, 'CB1')""");
        // Link 1 runs from component CB1 to product PB1 on document 'issue'. Link 2 runs back from
        // PB1 to CB1, closing the cycle the trace must not follow again.
        await db.Database.ExecuteSqlAsync($"""
            INSERT INTO "BEAS_FTZUORDNUNG" ("LFDNR","BELNR_ID","BELPOS_ID","POS_ID","BASEDOCENTRY","BaseLine","From_ItemCode","FROM_ITEM","To_ItemCode","TO_ITEM")
            VALUES (1, {Run}, 1, 1, {issue}, 0, {component}, 'CB1', {product}, 'PB1'), (2, {Run}, 1, 1, {issue}, 0, {product}, 'PB1', {component}, 'CB1')
            """);
        await db.Database.ExecuteSqlAsync($"""INSERT INTO "OITL" ("LogEntry","ItemCode","DocType","DocEntry","DocLine") VALUES ({Run}, {component}, 60, {issue}, 0), ({Run + 1}, {product}, 59, {issue}, 0)""");
        // The component's log entry carries -5 and the product's +2; these are the 5 traced and
        // the 2 on hand asserted below.
        await db.Database.ExecuteSqlAsync($"""INSERT INTO "ITL1" ("LogEntry","ItemCode","SysNumber","Quantity") VALUES ({Run}, {component}, 1, -5), ({Run + 1}, {product}, 1, 2)""");
    }

    [Fact]
    public async Task Batch_trace_of_a_product_lists_its_component_batch_with_the_issued_quantity_and_no_loop_back()
    {
        var (scope, db) = Company();
        using var _ = scope;
        // The transaction is never committed, so disposing it rolls back everything the test
        // wrote.
        await using var tx = await db.Database.BeginTransactionAsync();
        string product = $"VP{Run}", component = $"VC{Run}";
        await WriteBatchRouteAsync(db, product, component, Run);

        var result = await scope.ServiceProvider.GetRequiredService<IBatchTracingRepository>().TraceAsync(
            new BatchTraceRequestDto { ItemCode = product, DistNumber = "PB1", Direction = "madeFrom", Area = "direct" });

        // Assert.Collection also fixes the count at two, so a node reached again through link 2
        // would fail the test. The root is PB1 at level 0, and CB1 is its only child at level 1
        // under node "0".
        Assert.Collection(result.Nodes,
            root => Assert.Equal((product, "PB1", 0, "root"), (root.ItemCode, root.DistNumber, root.Level, root.LinkType)),
            child =>
            {
                Assert.Equal((component, "CB1", 1, "direct", "0"), (child.ItemCode, child.DistNumber, child.Level, child.LinkType, child.ParentNodeId));
                // The -5 logged for the component comes back without its sign.
                Assert.Equal(5m, child.Quantity);
            });
        Assert.False(result.Truncated);
    }

    [Fact]
    public async Task Batch_trace_gives_a_linked_component_batch_without_a_system_number_no_quantity()
    {
        var (scope, db) = Company();
        using var _ = scope;
        await using var tx = await db.Database.BeginTransactionAsync();
        string product = $"VP{Run}", component = $"VC{Run}";
        await WriteBatchRouteAsync(db, product, component, Run);
        // Link 3 names a component batch CB2 that has no OBTN row, so no system number or ITL1
        // quantity can match it.
        await db.Database.ExecuteSqlAsync($"""
            INSERT INTO "BEAS_FTZUORDNUNG" ("LFDNR","BELNR_ID","BELPOS_ID","POS_ID","BASEDOCENTRY","BaseLine","From_ItemCode","FROM_ITEM","To_ItemCode","TO_ITEM")
            VALUES (3, {Run}, 1, 1, {Run}, 0, {component}, 'CB2', {product}, 'PB1')
            """);

        var result = await scope.ServiceProvider.GetRequiredService<IBatchTracingRepository>().TraceAsync(
            new BatchTraceRequestDto { ItemCode = product, DistNumber = "PB1", Direction = "madeFrom", Area = "direct" });

        Assert.Equal(5m, Assert.Single(result.Nodes, n => n.DistNumber == "CB1").Quantity);
        // CB2 is still listed as a node, but its quantity is null rather than 0.
        Assert.Null(Assert.Single(result.Nodes, n => n.DistNumber == "CB2").Quantity);
    }

    [Fact]
    public async Task Start_candidates_for_an_unknown_item_fall_back_to_every_item_with_the_number_and_its_stock()
    {
        var (scope, db) = Company();
        using var _ = scope;
        await using var tx = await db.Database.BeginTransactionAsync();
        string product = $"VP{Run}", component = $"VC{Run}";
        await WriteBatchRouteAsync(db, product, component, Run);
        await db.Database.ExecuteSqlAsync($"""INSERT INTO "OITM" ("ItemCode","ItemName") VALUES ({product}, 'trace product')""");
        var tracing = scope.ServiceProvider.GetRequiredService<IBatchTracingRepository>();

        // The item code matches nothing, so the search falls back to every item holding a batch
        // PB1. Other items of the company may also hold one, hence Assert.Single with a predicate.
        var found = await tracing.FindStartCandidatesAsync("NO SUCH ITEM", "PB1");

        var start = Assert.Single(found, c => c.ItemCode == product);
        Assert.Equal((2m, false, "trace product"), (start.OnHand, start.IsSerial, start.ItemName));
        // A distribution number of spaces only yields no candidates, even for a known item.
        Assert.Empty(await tracing.FindStartCandidatesAsync(product, "   "));
    }

    [Fact]
    public async Task Wo_status_grid_computes_status_progress_and_risk_tags_and_filters_by_status()
    {
        var (scope, db) = Company();
        using var _ = scope;
        await using var tx = await db.Database.BeginTransactionAsync();
        var item = $"WS{Run}";
        db.WorkOrders.Add(Blank(new WorkOrderDB { DocEntry = Run }));
        db.WorkOrdersPositions.Add(Blank(new WorkOrderPositionDB { DocEntry = Run, LineNumber = 1, ItemCode = item, QuantityPlanned = 10, QuantityMade = 10, DeliveryDate = DateTime.Today.AddDays(-1) }));
        db.WorkOrdersPositions.Add(Blank(new WorkOrderPositionDB { DocEntry = Run, LineNumber = 2, ItemCode = item, QuantityPlanned = 8, QuantityMade = 0, DeliveryDate = DateTime.Today.AddDays(30) }));
        await db.SaveChangesAsync();
        await db.Database.ExecuteSqlAsync($"""
            INSERT INTO "BEASV_WORKORDER_ROUTING" ("DocEntry","LineNumber","LineNumber2","PositionType","InWork","Closed")
            VALUES ({Run}, 1, 10, 'master', 2, 1), ({Run}, 1, 20, 'master', 2, 1), ({Run}, 2, 10, 'master', 0, 0)
            """);
        var woStatus = scope.ServiceProvider.GetRequiredService<IWoStatusRepository>();
        WoStatusGridQuery Query(string filter) => new() { Filter = JsonDocument.Parse(filter).RootElement };

        // In a $$ raw string single braces stay JSON and only {{item}} is interpolated. The
        // itemCode filter limits the grid to the two positions written here.
        var grid = await woStatus.LoadWoStatusGridAsync(Query($$"""[{"selector":"itemCode","value":"{{item}}","strategy":"equalTo"}]"""), CancellationToken.None);

        Assert.Equal(2, grid.TotalCount);
        var (done, open) = (grid.Results[0], grid.Results[1]);
        Assert.Equal((1, 3, "10/10", 2), (done.WoPosId, done.WoStatus, done.QuantitySummary, done.ProductionProgress.Total));
        Assert.Equal(["Delayed"], done.RiskTags);
        Assert.Equal((2, 0), (open.WoPosId, open.WoStatus));
        Assert.Empty(open.RiskTags);

        var completed = await woStatus.LoadWoStatusGridAsync(Query($$"""[{"selector":"itemCode","value":"{{item}}","strategy":"equalTo"},{"selector":"woStatus","value":"3"}]"""), CancellationToken.None);
        Assert.Equal(1, Assert.Single(completed.Results).WoPosId);
    }

    [Fact]
    public async Task Current_income_lists_an_open_purchase_order_line_in_inventory_units_and_leaves_closed_lines_out()
    {
        var (scope, db) = Company();
        using var _ = scope;
        await using var tx = await db.Database.BeginTransactionAsync();
        var item = $"MI{Run}";
        await db.Database.ExecuteSqlAsync($"""INSERT INTO "OITM" ("ItemCode","ItemName") VALUES ({item}, 'income item')""");
        // The header's Confirmed "Y" is what the row reports as Released = true.
        db.PurchaseOrders.Add(Blank(new PurchaseOrderDB { DocEntry = Run, DocNum = Run, CardCode = "S1", Confirmed = "Y" }));
        // The open line is 3 purchase units at 4 inventory units each. The closed line below, with
        // nothing open, must not appear.
        db.PurchaseOrderLines.Add(Blank(new PurchaseOrderLineDB { DocEntry = Run, LineNum = 0, ItemCode = item, LineStatus = "O", Quantity = 3, OpenQuantity = 3, NumPerMsr = 4 }));
        db.PurchaseOrderLines.Add(Blank(new PurchaseOrderLineDB { DocEntry = Run, LineNum = 1, ItemCode = item, LineStatus = "C", Quantity = 2, OpenQuantity = 0, NumPerMsr = 1 }));
        await db.SaveChangesAsync();

        var rows = await scope.ServiceProvider.GetRequiredService<IMrpCurrentIncomeRepository>().Get().Where(r => r.ItemCode == item).ToListAsync();

        var row = Assert.Single(rows);
        // The key joins source, DocEntry and LineNum with "|". The quantity is 3 × NumPerMsr 4 =
        // 12 inventory units.
        Assert.Equal(($"PurchaseOrder|{Run}|0", 12m, true, "S1"), (row.Key, row.Quantity, row.Released, row.CardCode));
    }

    [Fact]
    public async Task External_production_lists_an_open_subcontracted_operation_with_what_is_ordered_and_still_open()
    {
        var (scope, db) = Company();
        using var _ = scope;
        await using var tx = await db.Database.BeginTransactionAsync();
        var buy = $"EP{Run}";
        await db.Database.ExecuteSqlAsync($"""INSERT INTO "OITM" ("ItemCode","ItemName") VALUES ({buy}, 'coating')""");
        db.WorkOrders.Add(Blank(new WorkOrderDB { DocEntry = Run }));
        db.WorkOrdersPositions.Add(Blank(new WorkOrderPositionDB { DocEntry = Run, LineNumber = 1, ItemCode = "PART", QuantityPlanned = 10 }));
        // Operation 10 is subcontracted to vendor S1 with buy as its purchase item. Operation 20,
        // flagged "N", must not be listed.
        db.WorkOrderRoutings.Add(Blank(new WorkOrderRoutingDB { DocEntry = Run, LineNumber = 1, PosId = 10, SubcontractFlag = "J", VendorCode = "S1", SubcontractItemCode = buy }));
        db.WorkOrderRoutings.Add(Blank(new WorkOrderRoutingDB { DocEntry = Run, LineNumber = 1, PosId = 20, SubcontractFlag = "N" }));
        db.PurchaseOrders.Add(Blank(new PurchaseOrderDB { DocEntry = Run, DocNum = Run, CardCode = "S1", Canceled = "N" }));
        // The purchase line points back to work order Run, position 1, operation 10, and orders 4
        // units.
        db.PurchaseOrderLines.Add(Blank(new PurchaseOrderLineDB { DocEntry = Run, LineNum = 0, ItemCode = buy, Quantity = 4, WoId = Run, WoPosId = 1, WoOperationId = 10, WoProduceQuantity = -1 }));
        await db.SaveChangesAsync();
        var external = scope.ServiceProvider.GetRequiredService<IExternalProductionRepository>();

        var result = await external.LoadExternalProductionAsync(new ExternalProductionRequest { WorkOrderId = Run });

        var line = Assert.Single(result.Results);
        // Planned 10 comes from the position and ordered 4 from the purchase line; open is 10 - 4
        // = 6, so the line is not fully ordered.
        Assert.Equal((10, 10m, 4m, 6m, false, buy), (line.OperationId, line.PlannedQuantity, line.OrderedQuantity, line.OpenQuantity, line.IsFullyOrdered, line.PurchaseItemCode));
        Assert.Null(line.BlockedReasonKey);
        // Filtering the same order to a supplier other than S1 lists nothing.
        Assert.Empty((await external.LoadExternalProductionAsync(new ExternalProductionRequest { WorkOrderId = Run, SupplierCode = "OTHER" })).Results);
    }

    [Fact]
    public async Task Aps_orders_of_a_start_window_keep_a_position_without_start_dates_as_starting_now()
    {
        var (scope, db) = Company();
        using var _ = scope;
        await using var tx = await db.Database.BeginTransactionAsync();
        db.ApsScenarios.Add(Blank(new ApsScenarioDB { Id = $"APS{Run}", StartWindowDays = 7 }));
        db.WorkOrders.Add(Blank(new WorkOrderDB { DocEntry = Run, TimeCalculate = 1 }));
        db.WorkOrdersPositions.Add(Blank(new WorkOrderPositionDB { DocEntry = Run, LineNumber = 1, Stage = 0, ItemCode = $"AP{Run}", QuantityPlanned = 1 }));
        // Position 2 starts in 30 days, outside the scenario's 7-day window; position 1 has no
        // StartDate.
        db.WorkOrdersPositions.Add(Blank(new WorkOrderPositionDB { DocEntry = Run, LineNumber = 2, Stage = 0, ItemCode = $"AP{Run}", QuantityPlanned = 1, StartDate = DateTime.Today.AddDays(30) }));
        await db.SaveChangesAsync();

        var orders = await scope.ServiceProvider.GetRequiredService<IApsRepository>().GetOrdersAsync($"APS{Run}", CancellationToken.None);

        Assert.Equal(1, Assert.Single(orders!, o => o.DocEntry == Run).LineNumber);
    }
}
