/*
 * Runs the precalculation, post-calculation definition and maintenance services against a
 * PostgreSQL database that configuration selects. Each test builds its own DI scope through
 * Scope(), with the tenant set from Company. Precalculation tests either seed a small bill of
 * materials with AddBom and drive the service, explosion, store and calculator in turn, or pass
 * hand-built rows from Row into CalculateAsync, which composes and calculates them without saving.
 * Tests that write through their own context open a transaction and never commit it, so disposing
 * it rolls the rows back. Services that commit on their own are undone afterwards by
 * MaintenanceCleanup or an explicit delete.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Models.CalculationScript;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.Maintenance.InternalMaintenance;
using BeasBusiness.Models.PostCalculation;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Audit;
using BeasBusiness.Others.Permissions;
using BeasBusiness.Others.Precalculation.Engine;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Implementations.Entities.ChangeLog;
using BeasBusiness.Services.Implementations.Entities.Maintenance.InternalMaintenances;
using BeasBusiness.Services.Implementations.Entities.PostCalculations;
using BeasBusiness.Services.Implementations.Entities.Precalculations;
using BeasBusiness.Services.Implementations.Entities.UnitsOfMeasure;
using BeasBusiness.Services.Implementations.System.SystemSettings;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.Engines;

/// <summary>
/// Precalculation (BOM explosion, valuation and the Pk engine), its header rules, and a maintenance object's change
/// log, through the program's own classes on the PostgreSQL stand-in; each test writes its rows inside a
/// transaction it rolls back.
/// </summary>
public class CostingTests
{
    /// <summary>
    /// Environment variables are added after the file values, so a variable with the same key
    /// overrides what .run/standins.env supplied.
    /// </summary>
    private static readonly IConfiguration Settings = new ConfigurationBuilder()
        .AddInMemoryCollection(StandInSettings())
        .AddEnvironmentVariables()
        .Build();

    /// <summary>
    /// Falls back to "SBODEMO" when neither the file nor the environment sets STANDIN_COMPANY.
    /// </summary>
    private static string Company => Settings["STANDIN_COMPANY"] ?? "SBODEMO";

    [Fact]
    public async Task A_precalculation_of_a_small_bill_of_materials_prices_the_assembly_from_its_components()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        // The transaction is disposed without a commit, so the seeded items, BOM lines and the new
        // precalculation are rolled back when the test ends.
        await using var tx = await db.Database.BeginTransactionAsync();
        var parent = AddBom(db, "PK.T.P", variants: null);
        await db.SaveChangesAsync();

        var settings = new SystemSettingsService(db);
        // The engine only converts quantities; the Service Layer client is for unit writes, which this test makes none of.
        var units = new UnitsOfMeasureService(db, null!);
        // Header() points the item, BOM and routing at the same code and uses schema PKT, which
        // AddBom has just ensured exists.
        var created = await new PrecalculationsService(db).CreateAsync(Header(parent.ItemCode), "manager");

        // As the positions service builds a new structure: root line, exploded BOM, stored, then calculated.
        var header = await db.Precalculations.AsNoTracking().FirstAsync(x => x.Id == created.Id);
        var store = new PkStore(db, settings, units);
        var columns = await store.ColumnsAsync();
        // Starts empty; InsertRootAsync and BuildNewAsync append rows to it, and only then are its
        // rows handed to the store.
        var buffer = new PkBuffer([]);
        var explosion = await PkExplosion.CreateAsync(db, settings, units, header, buffer);
        // The root must go in before the BOM is exploded, because the components are written one
        // level below it.
        await explosion.InsertRootAsync();
        // A header without a version is passed as an empty string.
        await explosion.BuildNewAsync(parent.ItemCode, header.Version ?? "", header.BomItemCode, header.RoutingId);
        // The calculator reads the structure back by precalculation id, so the buffer has to be
        // stored before CalculateAsync runs.
        await store.ReplaceAsync(created.Id, buffer.Rows.ToList(), columns);
        await new PrecalculationCalculator(db, settings, units).CalculateAsync(created.Id);

        // Ordering by BuchnrId puts the root first, which the lines[0] assertion relies on.
        var lines = await db.PrecalculationStructures.AsNoTracking()
            .Where(x => x.PrecalculationId == created.Id).OrderBy(x => x.BuchnrId).ToListAsync();
        // The root carries the made item; the BOM's two components sit one level below it, with their
        // quantities, valued at their average price (valuation "D").
        Assert.Equal(("PK.T.P", (short?)1, (short?)100), (lines[0].ItemCode, lines[0].Level, lines[0].LineType));
        var c1 = lines.Single(x => x.ItemCode == "PK.T.C1");
        var c2 = lines.Single(x => x.ItemCode == "PK.T.C2");
        // From AddBom: PK.T.C1 has average price 2 and stock quantity 2, so both figures are 2;
        // PK.T.C2 has price 3 and quantity 1.
        Assert.Equal((2m, 2m, (short?)2, (short?)50), (c1.PurchasePrice, c1.QuantityInventory, c1.Level, c1.LineType));
        Assert.Equal((3m, 1m, (short?)2, (short?)50), (c2.PurchasePrice, c2.QuantityInventory, c2.Level, c2.LineType));
    }

    [Fact]
    public async Task A_new_precalculation_needs_a_known_item_and_schema()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();

        // No transaction is opened here, because a header that fails validation must not be
        // written at all, which the last assertion checks.
        var error = await Assert.ThrowsAsync<ValidationException>(
            () => new PrecalculationsService(db).CreateAsync(Header("PK.NO.ITEM", "NOSCH"), "manager"));

        // Both problems appear in one message, so validation reports every failing field rather
        // than stopping at the first.
        Assert.Contains("Item 'PK.NO.ITEM' does not exist.", error.Message);
        Assert.Contains("Calculation schema 'NOSCH' does not exist.", error.Message);
        Assert.False(await db.Precalculations.AnyAsync(x => x.ItemCode == "PK.NO.ITEM"));
    }

    [Fact]
    public async Task A_bill_of_materials_with_variant_lines_needs_a_variant()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        await using var tx = await db.Database.BeginTransactionAsync();
        // Only the first BOM line (position 10) carries the variant string; the second line has
        // none.
        var parent = AddBom(db, "PK.V.P", variants: "JNNNNNNNNNNNNNNNNNNNNNNNNN");
        await db.SaveChangesAsync();
        var service = new PrecalculationsService(db);

        var error = await Assert.ThrowsAsync<ValidationException>(() => service.CreateAsync(Header(parent.ItemCode), "manager"));
        Assert.Contains("A variant is required", error.Message);

        // The same header with a short variant set is accepted, and the variant is kept on the
        // created precalculation.
        var dto = Header(parent.ItemCode);
        dto.ShortVariant = "A";
        Assert.Equal("A", (await service.CreateAsync(dto, "manager")).ShortVariant);
    }

    [Fact]
    public async Task An_operation_prices_its_scale_with_its_parallel_step()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        // An operation of 2 time units at rate 60 with a parallel step (art 55) at rate 30 that takes the same time: the
        // operation's scale costs are its own and half as much again.
        var rows = await CalculateAsync(db, 1m,
            Row(1, 100),
            Row(2, 52, ("ag_te", 2m), ("ag_grenzkosten", 60m), ("ag_vollkosten", 60m), ("costextented", 0m)),
            Row(3, 55, ("ag_grenzkosten", 30m), ("ag_vollkosten", 30m)));

        // rows[2] is the second row passed in, the operation; the buffer counts rows from 1.
        Assert.Equal(rows[2].Dec("fertkst_gk") * 1.5m, rows[2].Dec("fkgk1"));
        Assert.Equal(rows[2].Dec("fertkst_vk") * 1.5m, rows[2].Dec("hkvk1"));
    }

    [Fact]
    public async Task A_calculation_script_reads_the_material_overheads()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        await using var tx = await db.Database.BeginTransactionAsync();
        db.CalculationScripts.Add(new CalculationScriptDB { ScriptId = 9901, Scripting = "setvar=fccost=<sum.materialoverheads>" });
        await db.SaveChangesAsync();
        // A component at 10 with 20 % full-cost overheads, and a script line (art 2, reference 99) that runs script 9901.
        var rows = await CalculateAsync(db, 1m,
            Row(1, 100),
            Row(2, 50, ("st_ekpreis", 10m), ("ges_vollkosten_pz", 20m)),
            Row(0, 2, ("ges_bereich", 3m), ("ag_anzls", 99m), ("costextented", 9901m)));

        // 20 % of the component's price of 10 gives 2, read by the script line (row 3) through
        // sum.materialoverheads.
        Assert.Equal(2m, rows[3].Dec("ges_vollkosten_wert"));
    }

    [Fact]
    public async Task A_component_of_the_second_assembly_takes_the_scrap_of_its_own_operation()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        // Two assemblies on one level; the second one's operation (pos 10) scraps 10 % and its component is bound to it.
        var rows = await CalculateAsync(db, 1m,
            Row(1, 100),
            Row(2, 50, ("st_ke", "E")),
            Row(3, 50),
            Row(2, 50, ("st_ke", "E")),
            Row(3, 50, ("ag_ag_id", "10")),
            Row(3, 52, ("pos", 10m), ("ausschuss", 10m)));

        // Row 5 is the component bound to operation 10; 1.111111 is 1 / (1 − 0.10) to six places,
        // while the first assembly's component has no scrap applied.
        Assert.Equal(1.111111m, rows[5].Dec("st_ges_menge_lager"));
    }

    [Fact]
    public async Task A_working_state_without_a_lot_size_is_calculated_for_one_piece()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();

        // A component of 2 per piece.
        var rows = await CalculateAsync(db, null, Row(1, 100), Row(2, 50, ("st_menge_verbrauch", 2m), ("st_menge_lager", 2m)));

        // One piece at 2 per piece gives a total stock quantity of 2.
        Assert.Equal(2m, rows[2].Dec("st_ges_menge_lager"));
    }

    [Fact]
    public async Task A_maintenance_object_logs_its_creation_and_a_counter_change_with_history()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        // The service opens its own transaction per save, so the rows it writes are removed afterwards.
        using var cleanup = new MaintenanceCleanup(db, "PK.MTC.1");
        var service = new InternalMaintenancesService(db, new ChangeLogService(db));

        var created = await service.CreateAsync(new InternalMaintenanceDto { MaintenanceId = "PK.MTC.1", Description = "press" }, "manager");
        // Changing only the counter makes the update write exactly one "change" entry whose new
        // value is "120", plus a history row.
        created.Counter = 120;
        await service.UpdateAsync(created.MaintenanceNumber, created, "manager");

        var log = await service.GetChangeLogAsync(created.MaintenanceNumber);
        Assert.Contains(log, e => e.ChangeType == "new");
        Assert.Contains(log, e => e.ChangeType == "change" && e.NewValue == "120");
        Assert.True(await db.MaintenanceHistories.AnyAsync(h => h.MaintenanceNumber == created.MaintenanceNumber));
    }

    [Fact]
    public async Task A_maintenance_object_needs_an_id_that_is_not_taken()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        // The service opens its own transaction per save, so the rows it writes are removed afterwards.
        using var cleanup = new MaintenanceCleanup(db, "PK.MTC.2");
        var service = new InternalMaintenancesService(db, new ChangeLogService(db));

        // An id of only whitespace is rejected before anything is saved.
        await Assert.ThrowsAsync<ValidationException>(() => service.CreateAsync(new InternalMaintenanceDto { MaintenanceId = " " }, "manager"));
        await service.CreateAsync(new InternalMaintenanceDto { MaintenanceId = "PK.MTC.2" }, "manager");
        // ThrowsAnyAsync accepts any exception type, so the test pins only that a second object
        // with a taken id is refused, not how.
        await Assert.ThrowsAnyAsync<Exception>(() => service.CreateAsync(new InternalMaintenanceDto { MaintenanceId = "PK.MTC.2" }, "manager"));
    }

    [Fact]
    public async Task A_post_calculation_is_defined_with_a_known_valuation_and_an_ordered_range()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        var service = new PostCalculationsService(db);

        // The invalid valuation "X" and a reversed range (from 9, to 3) are both reported, with
        // the range error on DocEntryFrom.
        var error = await Assert.ThrowsAsync<FieldValidationException>(() => service.CreateAsync(
            new PostCalculationDto { Description = "pk test", Valuation = "X", DocEntryFrom = 9, DocEntryTo = 3 }, "manager"));
        // Sorting the field names makes the comparison independent of the order in which the
        // service lists errors.
        Assert.Equal(["DocEntryFrom", "Valuation"], error.Errors.Select(e => e.Field).OrderBy(f => f));
        Assert.False(await db.PostCalculations.AnyAsync(x => x.Description == "pk test"));

        // The service commits its own transaction, so the definition is removed afterwards.
        var created = await service.CreateAsync(new PostCalculationDto { Description = "pk test", Valuation = "D", DocEntryFrom = 3, DocEntryTo = 9 }, "manager");
        // The delete sits in finally so the committed definition is removed even when an assertion
        // fails.
        try
        {
            Assert.Equal(("D", 3, 9), (created.Valuation, created.DocEntryFrom, created.DocEntryTo));
            // The new definition's id is the highest one in the table.
            Assert.Equal(created.Id, await db.PostCalculations.MaxAsync(x => x.Id));
        }
        finally
        {
            // ExecuteDeleteAsync runs straight against the database and bypasses the change
            // tracker.
            await db.PostCalculations.Where(x => x.Id == created.Id).ExecuteDeleteAsync();
        }
    }

    /// <summary>Removes the maintenance object with the given id, its history and its change log.</summary>
    private sealed class MaintenanceCleanup(BeasDbContext db, string maintenanceId) : IDisposable
    {
        /// <summary>
        /// Runs synchronously and commits each delete at once, because the service's own commits
        /// are outside any test transaction.
        /// </summary>
        public void Dispose()
        {
            // Ids are materialised first, and every object carrying the id is cleaned, so a
            // duplicate created by the id test is removed too.
            foreach (var number in db.MaintenanceObjects.Where(x => x.MaintenanceId == maintenanceId).Select(x => x.MaintenanceNumber).ToList())
            {
                // Change log rows of type "mtc" are keyed by the maintenance number as text.
                var key = number.ToString();
                // The change log and history rows are deleted before the object row they belong
                // to.
                db.ChangeLogs.Where(x => x.Type == "mtc" && x.Identifier1 == key).ExecuteDelete();
                db.MaintenanceHistories.Where(x => x.MaintenanceNumber == number).ExecuteDelete();
                db.MaintenanceObjects.Where(x => x.MaintenanceNumber == number).ExecuteDelete();
            }
        }
    }

    /// <summary>
    /// Id 0 lets the service assign the key; valuation "D" values components at their average
    /// price.
    /// </summary>
    private static PrecalculationDto Header(string itemCode, string schema = "PKT") => new()
    {
        Id = 0,
        Description = "costing test",
        ItemCode = itemCode,
        SchemaId = schema,
        BomItemCode = itemCode,
        RoutingId = itemCode,
        Quantity1 = 1m,
        MaterialValuation = "D"
    };

    /// <summary>
    /// Calculates structure rows as the calculator does, without saving them, and returns them with the results (row 1
    /// first). Without a lot size the rows are an unsaved working state, as a saved costing skips a scale without quantity.
    /// </summary>
    private static async Task<PkBuffer> CalculateAsync(BeasDbContext db, decimal? lotSize, params Dictionary<string, object?>[] rows)
    {
        var settings = new SystemSettingsService(db);
        var units = new UnitsOfMeasureService(db, null!);
        var store = new PkStore(db, settings, units);
        // Each row becomes a PkRow in the order given, so callers index results by the position of
        // their Row arguments.
        var buffer = new PkBuffer(rows.Select(r => new PkRow(r)));
        // Case-insensitive like the rows, so "MENGE1" matches however the store spells the header
        // column.
        var header = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase) { ["MENGE1"] = lotSize };
        // With no lot size the rows are composed as temporary; a saved costing would skip a scale
        // without quantity.
        var loaded = await store.ComposeAsync(buffer, await store.ColumnsAsync(), header, temporary: lotSize is null);
        await new PrecalculationCalculator(db, settings, units).CalculateLoadedAsync(loaded, null, default);
        // Returns the buffer, not the loaded result; the calculator writes its figures into the
        // same rows the test passed in.
        return buffer;
    }

    /// <summary>A structure row of the given level and type; quantities 1 per 1 unless the values say otherwise.</summary>
    private static Dictionary<string, object?> Row(int level, int type, params (string Column, object? Value)[] values)
    {
        // Every row starts at 1 for consumption, stock and per quantity and a conversion of 1, so
        // a row only names what differs.
        var row = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
        {
            ["s_level"] = level, ["art"] = type, ["st_menge_verbrauch"] = 1m, ["st_menge_lager"] = 1m, ["st_menge_je"] = 1m, ["st_umr"] = 1m,
        };
        // Values overwrite the defaults by key, case-insensitively; if a column is named twice,
        // the later value wins.
        foreach (var (column, value) in values)
            row[column] = value;
        return row;
    }

    /// <summary>An assembly made of 2 x PK.T.C1 (average price 2) and 1 x PK.T.C2 (average price 3), and schema PKT.</summary>
    private static ItemDB AddBom(BeasDbContext db, string parentCode, string? variants)
    {
        var parent = new ItemDB { ItemCode = parentCode, ItemName = "assembly", ProcurementMethod = "M", InventoryItem = "Y" };
        // Component codes come from the parent code, for example "PK.T.P" gives "PK.T.C1" and
        // "PK.T.C2".
        var c1 = new ItemDB { ItemCode = parentCode.Replace(".P", ".C1"), ItemName = "part 1", ProcurementMethod = "B", AvgPrice = 2m, InventoryItem = "Y" };
        var c2 = new ItemDB { ItemCode = parentCode.Replace(".P", ".C2"), ItemName = "part 2", ProcurementMethod = "B", AvgPrice = 3m, InventoryItem = "Y" };
        db.Items.AddRange(parent, c1, c2);
        // Schema PKT is added only when absent, because another test or earlier data may already
        // hold it.
        if (!db.CalculationSchemas.Any(x => x.Code == "PKT"))
            db.CalculationSchemas.Add(new CalculationSchemaDB { Code = "PKT" });
        // Each BOM line sets both the Item navigation and ItemCode, so EF links it to the parent
        // added above in the same save.
        db.ItemMaterials.AddRange(
            new ItemMaterialDB { ItemCode = parentCode, Item = parent, PositionId = 10, IsActiveRaw = "J", MaterialCode = c1.ItemCode, StockQuantity = 2m, ConsumptionQuantity = 2m, QuantityPer = 1m, VariantsRaw = variants },
            new ItemMaterialDB { ItemCode = parentCode, Item = parent, PositionId = 20, IsActiveRaw = "J", MaterialCode = c2.ItemCode, StockQuantity = 1m, ConsumptionQuantity = 1m, QuantityPer = 1m });
        return parent;
    }

    private static IServiceScope Scope()
    {
        var services = new ServiceCollection();
        services.AddHttpContextAccessor();
        services.AddLogging();
        services.Configure<BeasDbOptions>(Settings.GetSection("Database"));
        services.AddSingleton<IAuditableEntityRegistry, AuditableEntityRegistry>();
        services.AddSingleton<IAuditConfigCache, AuditConfigCache>();
        services.AddScoped<IAuditContext, AuditContext>();
        services.AddScoped<AuditInterceptor>();
        services.AddSingleton<IPermissionRegistry, PermissionRegistry>();
        services.AddDbContext<BeasDbContext>();
        services.AddScoped<TenantProvider>();
        // Each test gets a fresh provider, so singletons such as the audit and permission
        // registries are not shared between tests.
        var scope = services.BuildServiceProvider().CreateScope();
        // The tenant is set on the scope before any test resolves services from it, so the context
        // is bound to the configured company.
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(Company);
        return scope;
    }

    /// <summary>The stand-ins' settings as scripts/standins.sh wrote them (.run/standins.env), for runs outside test.sh.</summary>
    private static Dictionary<string, string?> StandInSettings()
    {
        var settings = new Dictionary<string, string?>();
        // Walks up from the output directory to the filesystem root and stops at the first
        // .run/standins.env it finds.
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir is not null; dir = dir.Parent)
        {
            var file = Path.Combine(dir.FullName, ".run", "standins.env");
            if (!File.Exists(file)) continue;
            // Lines without '=' are skipped, and the value is everything after the first '=', so
            // values may contain '='.
            foreach (var line in File.ReadAllLines(file).Where(l => l.Contains('=')))
                settings[line[..line.IndexOf('=')].Replace("__", ":")] = line[(line.IndexOf('=') + 1)..];
            break;
        }
        // Returns an empty dictionary when no file is found, leaving environment variables and
        // defaults to supply the settings.
        return settings;
    }
}
