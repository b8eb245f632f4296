/*
 * Tests the inventory services against the configured company database instead of mocks. Each test
 * seeds rows with "T_" codes and 99xxxx entry numbers, calls one service built by hand, and checks
 * what it returns. WithDb opens the context for the configured company inside a transaction that
 * is never committed, so nothing a test saves is kept. Dependencies the tested paths never reach
 * are passed as null. The checks on refusal messages and user fields call static methods and need
 * no database.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.BeasInventoryMovement;
using BeasBusiness.Models.BillOfMaterialHeader;
using BeasBusiness.Models.BinLocation;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.PurchaseRequest;
using BeasBusiness.Models.StockMovement;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Implementations.Entities.Batches.BatchStocks;
using BeasBusiness.Services.Implementations.Entities.InventoryTransactions;
using BeasBusiness.Services.Implementations.Entities.Items.ItemMaterials;
using BeasBusiness.Services.Implementations.Entities.PurchaseRequests;
using BeasBusiness.Services.Implementations.System.SystemSettings;
using BeasBusiness.Services.Implementations.Views.InventoryMovements;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace Enterprise.Tests.Services;

/// <summary>
/// Inventory jobs (batch stock, bills of materials, purchase requests, inventory transactions and movements) on the demo company that
/// scripts/test.sh brings up; each test writes inside a transaction that is rolled back.
/// </summary>
public class InventoryTests
{
    /// <summary>
    /// Built once for the class. Values from the first .run/standins.env found above the test
    /// binaries load first, and environment variables added after them win on any shared key. The
    /// "Database" section configures BeasDbOptions, and "STANDIN_COMPANY" picks the tenant.
    /// </summary>
    private static readonly IConfiguration Settings = new ConfigurationBuilder()
        .AddInMemoryCollection(StandInSettings())
        .AddEnvironmentVariables()
        .Build();

    /// <summary>
    /// The batch holds 4 in T_W1 and 6 in T_W2. T_W2 also has a bin row of 6 in A-01, so the
    /// expected rows are (T_W1, "", 4) and (T_W2, A-01, 6).
    /// </summary>
    [Fact]
    public async Task Batch_stock_lists_a_batch_per_warehouse_and_per_beas_bin()
    {
        await WithDb(async db =>
        {
            // Both warehouse rows carry the batch's ItemCode and SysNumber, and point to it
            // through MdAbsEntry 990101. Each row must come back with the batch's DistNumber B-1,
            // as the last assertion checks.
            db.BatchNumbers.Add(new BatchNumberDB { AbsEntry = 990101, ItemCode = "T_BATCHED", SysNumber = 1, DistNumber = "B-1", Status = "0" });
            db.BatchNumberWarehouses.AddRange(
                new BatchNumberWarehouseDB { AbsEntry = 990101, ItemCode = "T_BATCHED", SysNumber = 1, MdAbsEntry = 990101, WhsCode = "T_W1", Quantity = 4 },
                new BatchNumberWarehouseDB { AbsEntry = 990102, ItemCode = "T_BATCHED", SysNumber = 1, MdAbsEntry = 990101, WhsCode = "T_W2", Quantity = 6 });
            // This row with BinType "1" is what makes T_W2 a bin warehouse here. T_W1 has no such
            // row, so it keeps its plain quantity with an empty bin code.
            db.BeasWarehouses.Add(new BeasWarehouseDB { WhsCode = "T_W2", BinType = "1" });
            // The bin row names the batch by its DistNumber B-1, not by its AbsEntry.
            db.BeasBinLocationItems.Add(new BeasBinLocationItemDB { ItemCode = "T_BATCHED", BatchNum = "B-1", Rfid = "", WhsCode = "T_W2", BinCode = "A-01", OnHand = 6 });
            await db.SaveChangesAsync();

            // Ordering by WhsCode fixes the row order, so the tuple comparison does not depend on
            // the order the service returns rows in.
            var rows = await new BatchStocksService(db).Get().Where(r => r.ItemCode == "T_BATCHED").OrderBy(r => r.WhsCode).ToListAsync();

            // The BEAS bin warehouse shows its bin row, not its warehouse total.
            Assert.Equal([("T_W1", "", 4m), ("T_W2", "A-01", 6m)], rows.Select(r => (r.WhsCode, r.BinCode, r.Quantity)));
            Assert.All(rows, r => Assert.Equal("B-1", r.DistNumber));
        });
    }

    /// <summary>
    /// Two lines are appended to one BOM, then a third is inserted after the first one's
    /// PositionId. Ordered by SortId, the lines must therefore read first, inserted, last.
    /// </summary>
    [Fact]
    public async Task Material_line_inserted_after_a_line_takes_the_next_sort_place()
    {
        await WithDb(async db =>
        {
            db.Items.AddRange(new ItemDB { ItemCode = "T_BOM", ItemName = "bom" }, new ItemDB { ItemCode = "T_MAT", ItemName = "mat" });
            await db.SaveChangesAsync();
            // The settings service gets the same context, so it sees this transaction's
            // uncommitted rows too.
            var service = new ItemMaterialsService(db, new SystemSettingsService(db));

            var first = await service.CreateAsync(Line("T_BOM", "T_MAT"), "tester");
            var last = await service.CreateAsync(Line("T_BOM", "T_MAT"), "tester");
            var inserted = await service.CreateAsync(Line("T_BOM", "T_MAT"), "tester", insertAfterPositionId: first.PositionId);

            var order = await service.Get().Where(m => m.ItemCode == "T_BOM").OrderBy(m => m.SortId).Select(m => m.PositionId).ToListAsync();
            Assert.Equal([first.PositionId, inserted.PositionId, last.PositionId], order);
            // Line sets no description, so "mat" can only come from the ItemName of material
            // T_MAT.
            Assert.Equal("mat", inserted.ResolvedDescription);
            Assert.True(inserted.IsActive);
        });
    }

    /// <summary>
    /// The second call also names the locked BOM, yet expects ArgumentException. So the unknown
    /// material T_NOPE is checked before the lock, and swapping those checks would break this test.
    /// </summary>
    [Fact]
    public async Task Locked_bill_of_materials_and_unknown_material_are_refused()
    {
        await WithDb(async db =>
        {
            db.Items.AddRange(new ItemDB { ItemCode = "T_LOCKED", ItemName = "locked" }, new ItemDB { ItemCode = "T_MAT", ItemName = "mat" });
            // CanModify 0 on the header is what locks T_LOCKED; T_MAT has no header.
            db.BillOfMaterialHeaders.Add(new BillOfMaterialHeaderDB { ItemCode = "T_LOCKED", CanModify = 0 });
            await db.SaveChangesAsync();
            var service = new ItemMaterialsService(db, new SystemSettingsService(db));

            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => service.CreateAsync(Line("T_LOCKED", "T_MAT"), "tester"));
            await Assert.ThrowsAsync<ArgumentException>(() => service.CreateAsync(Line("T_LOCKED", "T_NOPE"), "tester"));
        });
    }

    /// <summary>
    /// All four requests name the unknown item T_NOPE. The quantity, type and work order refusals
    /// must therefore be decided before the item lookup, or each would report
    /// REFUSED_ITEM_NOT_FOUND. Refusals come back as results with Posted false, not as exceptions.
    /// </summary>
    [Fact]
    public async Task Goods_issue_is_refused_before_sap_for_an_unknown_item_a_zero_quantity_and_a_bad_type()
    {
        await WithDb(async db =>
        {
            var service = Transactions(db);

            var unknown = await service.CreateGoodsIssueAsync(new GoodsIssueRequestDto { TransactionType = "M", ItemCode = "T_NOPE", Quantity = 1, Reference = "" });
            var zero = await service.CreateGoodsIssueAsync(new GoodsIssueRequestDto { TransactionType = "M", ItemCode = "T_NOPE", Quantity = 0, Reference = "" });
            var badType = await service.CreateGoodsIssueAsync(new GoodsIssueRequestDto { TransactionType = "X", ItemCode = "T_NOPE", Quantity = 1, Reference = "" });
            var noWorkOrder = await service.CreateGoodsIssueAsync(new GoodsIssueRequestDto { TransactionType = "F", ItemCode = "T_NOPE", Quantity = 1, Reference = "" });

            Assert.False(unknown.Posted);
            // LineNumber 1 is the request's single line, counted from 1.
            Assert.Equal(("INVENTORY_TRANSACTIONS.REFUSED_ITEM_NOT_FOUND", 1), (unknown.ReasonKey, unknown.LineNumber));
            Assert.Equal("INVENTORY_TRANSACTIONS.REFUSED_QUANTITY", zero.ReasonKey);
            Assert.Equal("INVENTORY_TRANSACTIONS.REFUSED_TYPE", badType.ReasonKey);
            Assert.Equal("INVENTORY_TRANSACTIONS.REFUSED_WORK_ORDER_REQUIRED", noWorkOrder.ReasonKey);
        });
    }

    /// <summary>
    /// The "[line: 2]" marker selects "T_B", the second code in the list, so line numbers count
    /// from 1 into the item codes. A message without that pattern yields null.
    /// </summary>
    [Fact]
    public void Sap_negative_inventory_message_names_the_line_and_its_item()
    {
        var refusal = InventoryTransactionsService.ReadableSapRefusal("Quantity falls into negative inventory [line: 2]", ["T_A", "T_B"]);
        var unknown = InventoryTransactionsService.ReadableSapRefusal("Some other SAP error", ["T_A"]);

        Assert.Equal(("INVENTORY_TRANSACTIONS.REFUSED_NOT_ENOUGH_STOCK", "T_B", 2), (refusal!.ReasonKey, refusal.ReasonDetail, refusal.LineNumber));
        Assert.Null(unknown);
    }

    /// <summary>
    /// The amount field (type "B") reads a comma as a thousands separator, so "1,234.50" becomes
    /// 1234.50. "1234,5" is refused rather than read as 1234.5. The result carries either Values or
    /// Refused.
    /// </summary>
    [Fact]
    public void An_amount_user_field_reads_thousands_groups_and_refuses_a_decimal_comma()
    {
        var amount = new InventoryTransactionUserFieldDto { Name = "U_Amount", Label = "Amount", Type = "B" };
        var grouped = InventoryTransactionsService.ResolveUserFields([amount], new Dictionary<string, string> { ["U_Amount"] = "1,234.50" });
        var comma = InventoryTransactionsService.ResolveUserFields([amount], new Dictionary<string, string> { ["U_Amount"] = "1234,5" });

        Assert.Equal(1234.50m, grouped.Values!["U_Amount"]);
        Assert.Equal("INVENTORY_TRANSACTIONS.REFUSED_USER_FIELD_INVALID", comma.Refused?.ReasonKey);
    }

    /// <summary>
    /// T_BUY holds 12 inventory units per "box". Three boxes are stored as Quantity 36 (3 × 12),
    /// and Total 6 is purchase quantity 3 × price 2. A zero purchase quantity throws
    /// ArgumentException, unlike goods issue refusals, which come back as results.
    /// </summary>
    [Fact]
    public async Task Purchase_request_is_stored_in_inventory_units_and_listed_in_purchase_units()
    {
        await WithDb(async db =>
        {
            db.Items.Add(new ItemDB { ItemCode = "T_BUY", ItemName = "bought", PurchaseItem = "Y", PurchaseConversionFactor = 12, PurchaseUoM = "box" });
            await db.SaveChangesAsync();
            // CreateAsync with these inputs never uses the two null dependencies.
            var service = new PurchaseRequestsService(db, null!, null!, TimeProvider.System, NullLogger<PurchaseRequestsService>.Instance);

            var created = await service.CreateAsync(new PurchaseRequestCreateDto { ItemCode = "T_BUY", PurchaseQuantity = 3, Price = 2 }, "tester");
            await Assert.ThrowsAsync<ArgumentException>(() => service.CreateAsync(new PurchaseRequestCreateDto { ItemCode = "T_BUY", PurchaseQuantity = 0 }, "tester"));

            Assert.Equal((36m, 3m, 12m, "box", 6m), (created.Quantity!.Value, created.PurchaseQuantity!.Value, created.NumInBuy, created.PurchaseUom, created.Total!.Value));
            Assert.Null(created.DocumentKind);
        });
    }

    /// <summary>
    /// Of three movements, 990203 is in T_W9 and is filtered out, leaving TotalCount 2. In0Out1 0
    /// shows as InQty and 1 as OutQty. Newest first puts today's receipt of 5 ahead of yesterday's
    /// issue of 2.
    /// </summary>
    [Fact]
    public async Task Inventory_movements_list_beas_receipts_and_issues_newest_first()
    {
        await WithDb(async db =>
        {
            db.BeasInventoryMovements.AddRange(
                new BeasInventoryMovementDB { TransNum = 990201, ItemCode = "T_MOVED", In0Out1 = 1, Quantity = 2, Warehouse = "T_W1", DocDate = DateTime.Today.AddDays(-1), TransType = 60 },
                new BeasInventoryMovementDB { TransNum = 990202, ItemCode = "T_MOVED", In0Out1 = 0, Quantity = 5, Warehouse = "T_W1", DocDate = DateTime.Today, TransType = 59 },
                new BeasInventoryMovementDB { TransNum = 990203, ItemCode = "T_MOVED", In0Out1 = 0, Quantity = 7, Warehouse = "T_W9", DocDate = DateTime.Today, TransType = 59 });
            await db.SaveChangesAsync();
            var service = new InventoryMovementsService(db, null!, NullLogger<InventoryMovementsService>.Instance);

            // Page 1 with up to 50 rows holds both matches, so the count and the listed rows
            // agree.
            var page = await service.GetMovements(new StockMovementQueryDto { ItemCodes = "T_MOVED", Warehouse = "T_W1", Page = 1, MaxToShow = 50 }, CancellationToken.None);

            Assert.Equal(2, page.TotalCount);
            Assert.Equal([(5m, 0m), (0m, 2m)], page.Results.Select(r => (r.InQty, r.OutQty)));
        });
    }

    /// <summary>
    /// Builds the minimal active material line the material tests send; only the BOM item and the
    /// material code vary.
    /// </summary>
    private static ItemMaterialDto Line(string itemCode, string material) =>
        new() { ItemCode = itemCode, PositionId = 1, MaterialCode = material, IsActive = true };

    /// <summary>The service with its database and settings; the refusals tested here stop before SAP and the bins.</summary>
    private static InventoryTransactionsService Transactions(BeasDbContext db) =>
        new(db, null!, null!, new SystemSettingsService(db), null!, null!, NullLogger<InventoryTransactionsService>.Instance);

    /// <summary>
    /// TenantProvider is scoped, so the override set here is the same instance the context gets
    /// when resolved afterwards from this scope. The transaction is disposed without a commit,
    /// which discards everything body saved, including when body throws.
    /// </summary>
    private static async Task WithDb(Func<BeasDbContext, Task> body)
    {
        var services = new ServiceCollection();
        services.AddHttpContextAccessor();
        services.Configure<BeasDbOptions>(Settings.GetSection("Database"));
        services.AddDbContext<BeasDbContext>();
        services.AddScoped<TenantProvider>();
        await using var provider = services.BuildServiceProvider();
        using var scope = provider.CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(Settings["STANDIN_COMPANY"] ?? "SBODEMO");
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        await using var tx = await db.Database.BeginTransactionAsync();
        await body(db);
    }

    /// <summary>The stand-ins' settings as scripts/standins.sh wrote them (.run/standins.env), for runs outside test.sh.</summary>
    private static Dictionary<string, string?> StandInSettings()
    {
        // Walks from the binary folder toward the root and reads only the first standins.env
        // found. Each line splits at its first '=', and "__" in the key becomes ":". For example,
        // "Database__Name=a=b" gives key "Database:Name" with value "a=b". Lines without '=' are
        // skipped, a repeated key keeps its last value, and with no file the dictionary is empty.
        var settings = new Dictionary<string, string?>();
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir is not null; dir = dir.Parent)
        {
            var file = Path.Combine(dir.FullName, ".run", "standins.env");
            if (!File.Exists(file)) continue;
            foreach (var line in File.ReadAllLines(file).Where(l => l.Contains('=')))
                settings[line[..line.IndexOf('=')].Replace("__", ":")] = line[(line.IndexOf('=') + 1)..];
            break;
        }
        return settings;
    }
}
