/*
 * Tests the inventory history, MRP item-warehouse, material requirement and sales-to-production
 * views on a host fixture shared by the class. Each test opens a company-scoped service scope and
 * writes its rows inside an uncommitted transaction of that scope. Only the first test signs in,
 * through ServiceLayerLoginAsync and SignedIn, so that stock can be posted through
 * InventoryTransactionsService before the history is read. Code gives each test unique item and
 * warehouse codes. Blank fills the NOT NULL text columns. A second class checks the history and
 * MRP endpoints over HTTP on the web host collection.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemWarehouse;
using BeasBusiness.Models.MaterialRequirement;
using BeasBusiness.Models.PostingPeriod;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Models.SalesOrdersToProductionOrders;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Implementations.Entities.InventoryTransactions;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Services.Repositories.System.Auth;
using BeasBusiness.Services.Repositories.Views;
using Enterprise.Tests.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Enterprise.Tests.Views;

/// <summary>
/// The inventory history and MRP item-warehouse views as the API host's DI joins them, on the stand-in company: stock
/// posted through the Service Layer stand-in, the rest written by the test inside the scope's transaction (rolled back).
/// </summary>
public class InventoryHistoryViewTests(WebApiJobsTests.Host factory) : IClassFixture<WebApiJobsTests.Host>
{
    private static readonly string Company = Environment.GetEnvironmentVariable("STANDIN_COMPANY") ?? "SBODEMO";

    [Fact]
    public async Task Inventory_history_shows_the_stock_left_by_a_receipt_and_an_issue_posted_to_sap()
    {
        // The scope's user carries the session that LoginSBO returned. The receipt and issue below
        // post with it.
        using var scope = SignedIn(await ServiceLayerLoginAsync());
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        // Never committed: the rows written below are discarded with the scope's context.
        await db.Database.BeginTransactionAsync();
        var code = Code();
        // The item code is also used as the warehouse code, and onHand is null. No item-warehouse
        // row is written, so all stock comes from the two postings.
        AddItemAndWarehouses(db, code, null, code);
        // Posting needs an open period covering today. One is added only when none exists.
        await OpenPostingPeriodAsync(db);
        await db.SaveChangesAsync();
        var transactions = Transactions(scope);
        // A receipt of 5 and then an issue of 2 leave 3 on hand in that single warehouse.
        Assert.True((await transactions.CreateGoodsReceiptAsync(new GoodsReceiptRequestDto
            { TransactionType = "M", ItemCode = code, WarehouseCode = code, Quantity = 5, Reference = "" }, "manager")).Posted);
        Assert.True((await transactions.CreateGoodsIssueAsync(new GoodsIssueRequestDto
            { TransactionType = "M", ItemCode = code, WarehouseCode = code, Quantity = 2, Reference = "" })).Posted);

        var history = await scope.ServiceProvider.GetRequiredService<IInventoryHistoryRepository>().LoadInventoryHistory(code, default);

        Assert.NotNull(history);
        Assert.Equal((code, "view test"), (history.ItemInfo.ItemCode, history.ItemInfo.ItemName));
        var stock = Assert.Single(history.WarehouseStock);
        Assert.Equal((code, 3m, 3m), (stock.WarehouseCode, stock.OnHand, stock.Available));
    }

    [Fact]
    public async Task Consumption_history_sums_receipts_and_issues_per_month_of_the_last_year()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        await db.Database.BeginTransactionAsync();
        var item = Code();
        AddItemAndWarehouses(db, item, null);
        await db.SaveChangesAsync();
        // Today, one month back, and two years back. The oldest row lies outside the last year.
        var (now, before, old) = (DateTime.Today, DateTime.Today.AddMonths(-1), DateTime.Today.AddYears(-2));
        // A random TransNum from 100000000 to 899999999, so the five rows rarely meet existing
        // ones.
        var entry = Random.Shared.Next(100_000_000, 900_000_000);
        // The interpolated values are sent as parameters, not spliced into the SQL text.
        await db.Database.ExecuteSqlAsync($"""
            INSERT INTO "B1_OinmWithBinTransfer" ("TransNum", "DocLineNum", "TransType", "ItemCode", "DocDate", "InQty", "OutQty")
            VALUES ({entry}, 0, 59, {item}, {now}, 5, 0), ({entry + 1}, 0, 60, {item}, {now}, 0, 2), ({entry + 2}, 0, 60, {item}, {before}, 0, 1),
                   ({entry + 3}, 0, 59, {item}, {old}, 9, 0), ({entry + 4}, 0, 67, {item}, {now}, 4, 0)
            """);

        var history = await scope.ServiceProvider.GetRequiredService<IInventoryHistoryRepository>().LoadInventoryHistory(item, default);

        // Worked through: this month has 5 in from the type-59 row and 2 out, and last month has 1
        // out. The two-year-old 9 and the type-67 row of 4 are not counted. The earlier month
        // comes first.
        Assert.Equal([(before.Month, 0m, 1m), (now.Month, 5m, 2m)],
            history!.ConsumptionHistory.Select(m => (m.Month, m.ProducedQty, m.ConsumedQty)));
    }

    [Fact]
    public async Task Unknown_item_has_no_history()
    {
        using var scope = Scope();
        // A freshly generated code that no row carries yields null rather than an empty history.
        Assert.Null(await scope.ServiceProvider.GetRequiredService<IInventoryHistoryRepository>().LoadInventoryHistory(Code(), default));
    }

    [Fact]
    public async Task Production_orders_list_open_lines_that_make_or_use_the_item_and_filter_by_work_order()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        await db.Database.BeginTransactionAsync();
        var item = Code();
        var order = Random.Shared.Next(100_000_000, 900_000_000);
        db.WorkOrders.Add(Blank(new WorkOrderDB { DocEntry = order }));
        db.WorkOrdersPositions.AddRange(
            Blank(new WorkOrderPositionDB { DocEntry = order, LineNumber = 1, ItemCode = item, QuantityPlanned = 10, QuantityMade = 2 }),
            Blank(new WorkOrderPositionDB { DocEntry = order, LineNumber = 2, ItemCode = item, QuantityPlanned = 4, Closed = true }));
        db.WorkOrdersPositions.Add(Blank(new WorkOrderPositionDB { DocEntry = order + 1, LineNumber = 1, ItemCode = "OTHER", QuantityPlanned = 1 }));
        db.WorkOrders.Add(Blank(new WorkOrderDB { DocEntry = order + 1 }));
        db.WorkOrderMaterials.Add(Blank(new WorkOrderMaterialDB { DocEntry = order + 1, LineNumber = 1, BomLineId = 3, ItemCode = item, TotalQuantityWarehouseUnit = 6 }));
        await db.SaveChangesAsync();
        var history = scope.ServiceProvider.GetRequiredService<IInventoryHistoryRepository>();

        var all = await history.LoadProductionOrders(item, new GridQuery(), default);
        // The grid filter is a JSON array of selector, value and strategy. Here woId must equal
        // order + 1, given as text.
        var one = await history.LoadProductionOrders(item, new GridQuery
            { Filter = JsonSerializer.SerializeToElement(new[] { new { selector = "woId", value = (order + 1).ToString(), strategy = "equalTo" } }) }, default);

        // Two rows are expected. Source P is the line making the item, In Progress because 2 are
        // made. Source M is the material row, Open with nothing produced and 6 planned.
        Assert.Equal(2, all.TotalCount);
        Assert.Equal([(order, "P", "In Progress", 10m, 2m), (order + 1, "M", "Open", 6m, 0m)],
            all.Results.OrderBy(r => r.WoId).Select(r => (r.WoId, r.Source, r.Status, r.PlannedQty, r.ProducedQty)));
        // The material row's PosId is its BomLineId, 3.
        Assert.Equal((order + 1, 3), (Assert.Single(one.Results).WoId, one.Results[0].PosId));
    }

    [Fact]
    public async Task Mrp_item_warehouses_take_the_staging_scenarios_warehouse_lists_and_open_work_order_receipts()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        await db.Database.BeginTransactionAsync();
        string item = Code(), planned = Code(), replenishment = Code();
        // The item has 7 on hand in both the planned and the replenishment warehouse.
        AddItemAndWarehouses(db, item, 7, planned, replenishment);
        var order = Random.Shared.Next(100_000_000, 900_000_000);
        db.WorkOrders.Add(Blank(new WorkOrderDB { DocEntry = order }));
        // 10 planned and 4 made leave an open work-order receipt of 6 into the planned warehouse.
        db.WorkOrdersPositions.Add(Blank(new WorkOrderPositionDB
            { DocEntry = order, LineNumber = 1, ItemCode = item, WarehouseCode = planned, QuantityPlanned = 10, QuantityMade = 4 }));
        await db.SaveChangesAsync();
        // Scenario 0 is replaced inside the transaction, so whatever was there before comes back
        // at rollback.
        await db.Database.ExecuteSqlAsync($"""DELETE FROM "BEAS_MRP_PLANUNG" WHERE "NR" = 0""");
        // OVERRIDING SYSTEM VALUE lets NR be given for an identity column. The planned list holds
        // "XX", which matches no warehouse here, and the planned warehouse. The replenishment list
        // holds only the replenishment warehouse.
        await db.Database.ExecuteSqlAsync($"""
            INSERT INTO "BEAS_MRP_PLANUNG" ("NR", "AKTIV_LAGER", "WHSCODES", "WHSCODESREPLENISHMENT")
            OVERRIDING SYSTEM VALUE VALUES (0, 'Y', {"XX," + planned}, {replenishment})
            """);
        var view = scope.ServiceProvider.GetRequiredService<IMrpItemWarehousesRepository>();

        var rows = await view.Get().Where(r => r.ItemCode == item).ToListAsync();
        var refill = await view.GetReplenishment().Where(r => r.ItemCode == item).ToListAsync();

        var row = Assert.Single(rows);
        // Only the planned warehouse gives a row: scenario 0, 7 on hand, 6 receipt, no issue.
        Assert.Equal((0, planned, 7m, 6m, 0m), (row.ScenarioId, row.WhsCode, row.OnHand, row.WoReceipt, row.WoIssue));
        Assert.Equal(replenishment, Assert.Single(refill).WhsCode);
    }

    [Fact]
    public async Task Material_requirements_of_a_work_order_mark_the_line_the_stock_cannot_cover_as_a_shortage()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        await db.Database.BeginTransactionAsync();
        string scarce = Code(), plenty = Code();
        var order = Random.Shared.Next(100_000_000, 900_000_000);
        // The scarce item has 2 in stock and the plentiful one has 50.
        db.Items.AddRange(Blank(new ItemDB { ItemCode = scarce, ItemName = "scarce", OnHand = 2 }), Blank(new ItemDB { ItemCode = plenty, ItemName = "plenty", OnHand = 50 }));
        db.WorkOrders.Add(Blank(new WorkOrderDB { DocEntry = order }));
        db.WorkOrdersPositions.Add(Blank(new WorkOrderPositionDB { DocEntry = order, LineNumber = 1, ItemCode = "ASSEMBLY", QuantityPlanned = 5 }));
        // Worked through: scarce needs 10, of which 3 are booked, so 7 are open against 2 in stock
        // and the line is NotOk. Plenty needs 4 against 50 and is Ok.
        db.WorkOrderMaterials.AddRange(
            Blank(new WorkOrderMaterialDB { DocEntry = order, LineNumber = 1, BomLineId = 1, ItemCode = scarce, TotalQuantityWarehouseUnit = 10, BookedQuantity = 3 }),
            Blank(new WorkOrderMaterialDB { DocEntry = order, LineNumber = 1, BomLineId = 2, ItemCode = plenty, TotalQuantityWarehouseUnit = 4 }));
        await db.SaveChangesAsync();
        var requirements = scope.ServiceProvider.GetRequiredService<IMaterialRequirementRepository>();

        var all = await requirements.LoadMaterialRequirementsAsync(new MaterialRequirementRequest { WorkOrderId = order });
        var shortage = await requirements.LoadMaterialRequirementsAsync(new MaterialRequirementRequest { WorkOrderId = order, OnlyShortage = true });

        Assert.Equal((2, 1, 1), (all.Summary!.TotalMaterials, all.Summary.MaterialsOk, all.Summary.MaterialsNotOk));
        var line = Assert.Single(shortage.Results);
        Assert.Equal((scarce, 7m, MaterialStatus.NotOk, "ASSEMBLY"), (line.ItemCode, line.OpenQuantity, line.Status, line.AssemblyItemCode));
    }

    [Fact]
    public async Task A_material_line_reserved_in_full_is_no_shortage()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        await db.Database.BeginTransactionAsync();
        var reserved = Code();
        var order = Random.Shared.Next(100_000_000, 900_000_000);
        db.Items.Add(Blank(new ItemDB { ItemCode = reserved, ItemName = "reserved", OnHand = 4 }));
        db.WorkOrders.Add(Blank(new WorkOrderDB { DocEntry = order }));
        db.WorkOrdersPositions.Add(Blank(new WorkOrderPositionDB { DocEntry = order, LineNumber = 1, ItemCode = "ASSEMBLY", QuantityPlanned = 4 }));
        db.WorkOrderMaterials.Add(Blank(new WorkOrderMaterialDB { DocEntry = order, LineNumber = 1, BomLineId = 1, ItemCode = reserved, TotalQuantityWarehouseUnit = 4 }));
        db.Reservations.Add(Blank(new ReservationDB { DocEntry = order, LineNumber = 1, ItemCode = reserved, BaseType = "wo", BaseDocEntry = order, BaseLineNum = 1, BaseLineNum2 = 1, Quantity = 4 }));
        await db.SaveChangesAsync();

        var result = await scope.ServiceProvider.GetRequiredService<IMaterialRequirementRepository>()
            .LoadMaterialRequirementsAsync(new MaterialRequirementRequest { WorkOrderId = order });

        var line = Assert.Single(result.Results);
        Assert.Equal((0m, MaterialStatus.Ok), (line.OpenQuantity, line.Status));
    }

    [Fact]
    public async Task Sales_order_lines_left_for_production_are_the_open_quantity_less_reservations_and_planned_work_orders()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        await db.Database.BeginTransactionAsync();
        var item = Code();
        var order = Random.Shared.Next(100_000_000, 900_000_000);
        // A random DocEntry serves as the sales order, its DocNum and the work order, which the
        // Base fields below refer to.
        db.SalesOrders.Add(Blank(new SalesOrderDB { DocEntry = order, DocNum = order, CardCode = "C1", DocStatus = "O", ObjType = "17" }));
        db.SalesOrderLines.AddRange(
            Blank(new SalesOrderLineDB { DocEntry = order, LineNum = 0, ItemCode = item, Quantity = 10, OpenQuantity = 10, LineStatus = "O" }),
            Blank(new SalesOrderLineDB { DocEntry = order, LineNum = 1, ItemCode = item, Quantity = 4, OpenQuantity = 4, LineStatus = "O" }));
        db.Reservations.Add(Blank(new ReservationDB { DocEntry = order, LineNumber = 1, ItemCode = item, BaseType = "17", BaseDocEntry = order, BaseLineNum = 0, Quantity = 3 }));
        db.WorkOrders.Add(Blank(new WorkOrderDB { DocEntry = order }));
        db.WorkOrdersPositions.AddRange(
            Blank(new WorkOrderPositionDB { DocEntry = order, LineNumber = 1, ItemCode = item, BaseType = "K", BaseEntry = order, BaseLine = 0, QuantityPlanned = 2 }),
            Blank(new WorkOrderPositionDB { DocEntry = order, LineNumber = 2, ItemCode = item, BaseType = "K", BaseEntry = order, BaseLine = 1, QuantityPlanned = 4 }));
        await db.SaveChangesAsync();

        var grid = await scope.ServiceProvider.GetRequiredService<ISalesOrdersToProductionOrdersRepository>()
            .LoadGridAsync(new SalesOrdersToProductionOrdersGridQuery { ItemCodes = item }, default);

        var row = Assert.Single(grid.Results);
        Assert.Equal((order, 0, 10m, 3m, 2m, 5m), (row.DocEntry, row.LineNum, row.OpenQty, row.QuantityFromWarehouse, row.Gesamtmenge, row.RemainingQty));
    }

    /// <summary>
    /// "V" plus the first 7 hex digits of a new GUID: eight characters, distinct per call in
    /// practice.
    /// </summary>
    private static string Code() => "V" + Guid.NewGuid().ToString("N")[..7];

    /// <summary>A stock item and warehouses of its own; onHand, when given, is the item's stock in each of them.</summary>
    private static void AddItemAndWarehouses(BeasDbContext db, string item, decimal? onHand, params string[] warehouses)
    {
        db.Items.Add(Blank(new ItemDB { ItemCode = item, ItemName = "view test", InventoryItem = "Y" }));
        foreach (var code in warehouses)
        {
            var warehouse = Blank(new WarehouseDB { WhsCode = code, WhsName = "view test", Inactive = "N" });
            db.Warehouses.Add(warehouse);
            // A stock row per warehouse is written only when onHand is given. Its Warehouse
            // navigation is set to the warehouse added just above.
            if (onHand != null)
                db.ItemWarehouses.Add(Blank(new ItemWarehouseDB { ItemCode = item, WhsCode = code, Warehouse = warehouse, OnHand = onHand }));
        }
    }

    private static async Task OpenPostingPeriodAsync(BeasDbContext db)
    {
        var today = DateTime.Today;
        // An open period is one whose status is not "Y" and whose posting dates cover today.
        if (!await db.PostingPeriods.AnyAsync(p => p.PeriodStatus != "Y" && p.PostingDateFrom <= today && p.PostingDateTo >= today))
            db.PostingPeriods.Add(new PostingPeriodDB
            {
                AbsoluteEntry = await db.PostingPeriods.MaxAsync(p => (int?)p.AbsoluteEntry) + 1 ?? 1, Code = today.ToString("yyyy-MM"), PeriodStatus = "N",
                PostingDateFrom = today.AddYears(-1), PostingDateTo = today.AddYears(1), DueDateFrom = today.AddYears(-1),
                DueDateTo = today.AddYears(1), TaxDateFrom = today.AddYears(-1), TaxDateTo = today.AddYears(1),
            });
    }

    /// <summary>The company's text columns take no nulls: the ones a test leaves unset are written empty.</summary>
    private static T Blank<T>(T row)
    {
        // Only null, writable string properties of the static type T are filled, so values the
        // caller set stay.
        foreach (var p in typeof(T).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite && p.GetValue(row) is null))
            p.SetValue(row, "");
        return row;
    }

    private IServiceScope Scope()
    {
        // The fixture's host is shared by all tests of the class, while each call gets its own
        // scope.
        var scope = factory.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(Company);
        return scope;
    }

    private async Task<string> ServiceLayerLoginAsync()
    {
        using var scope = factory.Services.CreateScope();
        // The login result's Error becomes the failure message when the login fails.
        var login = await scope.ServiceProvider.GetRequiredService<IAuthRepository>().LoginSBO(Company, "manager", "manager");
        Assert.True(login.Success, login.Error);
        return login.SessionId!;
    }

    /// <summary>A request scope whose user carries the Service Layer session, as a signed-in request has it.</summary>
    private IServiceScope SignedIn(string sessionId)
    {
        var scope = Scope();
        // A request context is put on the accessor, with the scope as its services and a user
        // holding the SapSessionId claim.
        scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext
        {
            RequestServices = scope.ServiceProvider,
            User = new ClaimsPrincipal(new ClaimsIdentity([new Claim("SapSessionId", sessionId)], "ServiceLayer")),
        };
        return scope;
    }

    /// <summary>The inventory transactions service from the host's registrations (its quality-order part is not built yet).</summary>
    private static InventoryTransactionsService Transactions(IServiceScope scope)
    {
        var sp = scope.ServiceProvider;
        // The arguments follow the constructor's order. The sixth is passed as null!.
        return new(sp.GetRequiredService<BeasDbContext>(), sp.GetRequiredService<ISapServiceLayerClient>(), sp.GetRequiredService<IReservationsRepository>(),
            sp.GetRequiredService<ISystemSettingsRepository>(), sp.GetRequiredService<IBeasBinBookingRepository>(), null!,
            sp.GetRequiredService<ILogger<InventoryTransactionsService>>());
    }
}

/// <summary>The inventory history endpoint through the web host, for an item created through the API.</summary>
[Collection(WebHostCollection.Name)]
public class InventoryHistoryEndpointTests(WebHost host)
{
    [Fact]
    public async Task Item_created_through_the_api_has_a_history_and_an_unknown_item_answers_404()
    {
        var client = await host.ManagerAsync();
        // "W" plus 12 upper-case hex digits of a new GUID, new for each run.
        var item = "W" + Guid.NewGuid().ToString("N")[..12].ToUpperInvariant();
        (await client.PostAsJsonAsync("/api/renriza/Items", new { ItemCode = item, ItemName = "history item" })).EnsureSuccessStatusCode();

        using var found = await client.GetAsync($"/api/views/inventory-history/{item}");
        // The same code with "X" appended names an item that was never created, so the answer is
        // 404.
        using var missing = await client.GetAsync($"/api/views/inventory-history/{item}X");

        // This host's JSON uses camel-case names such as itemInfo.
        var info = (await WebHost.JsonAsync(found)).GetProperty("itemInfo");
        Assert.Equal((item, "history item"), (info.GetProperty("itemCode").GetString(), info.GetProperty("itemName").GetString()));
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
    }

    [Fact]
    public async Task Mrp_item_warehouse_lists_are_served_through_odata()
    {
        var client = await host.ManagerAsync();

        using var planned = await client.GetAsync("/api/renriza/MrpItemWarehouses?$top=5");
        // replenishment=true selects the replenishment list. Both answers must hold a "value"
        // array, which may be empty.
        using var replenishment = await client.GetAsync("/api/renriza/MrpItemWarehouses?replenishment=true&$top=5");

        Assert.Equal(JsonValueKind.Array, (await WebHost.JsonAsync(planned)).GetProperty("value").ValueKind);
        Assert.Equal(JsonValueKind.Array, (await WebHost.JsonAsync(replenishment)).GetProperty("value").ValueKind);
    }
}
