/*
 * Checks the product costing analysis against small work orders written directly into the
 * database, each inside a transaction that is never committed. Each test seeds a work order with
 * one position plus routing, time receipts, material movements or calculation schema lines, saves
 * them, then asks ProductCostingAnalysesService for that order and line over a window from one day
 * before the order date to today. The service is resolved from a DI scope built by Scope(), which
 * also sets the tenant. Each test then checks the single position the analysis returns.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.GoodsIssue;
using BeasBusiness.Models.GoodsReceipt;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.ProductCostingAnalysis;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderCalculationSchema;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Implementations.System.SystemSettings;
using BeasBusiness.Services.Implementations.Views.ProductCostingAnalyses;
using BeasBusiness.Services.Repositories.System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.Engines;

/// <summary>A post-calculation of one small work order through ProductCostingAnalysesService on the PostgreSQL stand-in;
/// the rows it writes are rolled back.</summary>
public class PostCalculationTests
{
    /// <summary>
    /// Environment variables override values read from the settings file for the same key.
    /// </summary>
    private static readonly IConfiguration Settings = new ConfigurationBuilder()
        .AddInMemoryCollection(StandInSettings())
        .AddEnvironmentVariables()
        .Build();

    [Fact]
    public async Task A_positions_time_receipts_are_costed_with_their_booked_minutes()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        await using var tx = await db.Database.BeginTransactionAsync();
        // Two days back, so every receipt and movement dated that day falls inside the requested
        // window from the day before to today.
        var day = DateTime.Today.AddDays(-2);
        // Blank fills unset string columns with "" so the header row can be inserted.
        db.WorkOrders.Add(Blank(new WorkOrderDB { DocEntry = 99501, OrderDate = day }));
        db.WorkOrdersPositions.Add(new WorkOrderPositionDB { DocEntry = 99501, LineNumber = 1, ItemCode = "PC-TEST", QuantityPlanned = 2 });
        db.WorkOrderRoutings.Add(Blank(new WorkOrderRoutingDB { DocEntry = 99501, LineNumber = 1, PosId = 10, Active = "J",
            Description = "Turning", PlannedRunTime = 30, QuantityPer = 1, TimePerQuantity = 1, Utilization = 100, OperationCount = 1 }));
        // The first receipt books 60 minutes and is active; the second books 30 minutes but has
        // Cancel = 1.
        db.ProductionTimes.AddRange(
            new ProductionTimeDB { BuchNrId = 99501, BelnrId = 99501, BelposId = 1, PosId = 10, AnfZeit = day.AddHours(8),
                EndZeit = day.AddHours(9), Zeit = 60, KostenGk = 30, KostenVk = 45, MengeGut = 2, Cancel = 0 },
            new ProductionTimeDB { BuchNrId = 99502, BelnrId = 99501, BelposId = 1, PosId = 10, AnfZeit = day.AddHours(10),
                EndZeit = day.AddHours(10.5), Zeit = 30, KostenGk = 30, KostenVk = 45, Cancel = 1 });
        await db.SaveChangesAsync();

        var result = await scope.ServiceProvider.GetRequiredService<ProductCostingAnalysesService>().CalculateAsync(
            new ProductCostingAnalysisRequestDto { DocEntry = 99501, LineNumber = 1, From = day.AddDays(-1), To = DateTime.Today });

        var position = Assert.Single(result.Positions);
        // The cancelled receipt counts neither its minutes nor its cost.
        Assert.Equal(60m, position.Minutes);
        // Only the sign of the labour cost is checked, not an exact amount.
        Assert.True(position.LabourFull > 0m);
    }

    [Fact]
    public async Task Cost_extension_2_plans_the_TN_time_beside_the_production_time_as_the_precalculation_does()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        await using var tx = await db.Database.BeginTransactionAsync();
        var day = DateTime.Today.AddDays(-2);
        db.WorkOrders.Add(Blank(new WorkOrderDB { DocEntry = 99503, OrderDate = day }));
        db.WorkOrdersPositions.Add(new WorkOrderPositionDB { DocEntry = 99503, LineNumber = 1, ItemCode = "PC-TEST", QuantityPlanned = 1 });
        // TE 30, TN 5 and TH 1000 make it visible which times the planned minutes include.
        db.WorkOrderRoutings.Add(Blank(new WorkOrderRoutingDB { DocEntry = 99503, LineNumber = 1, PosId = 10, Active = "J",
            Description = "Turning", PlannedRunTime = 30, TeardownTime = 5, HandlingTime = 1000, CostExtended = 2,
            QuantityPer = 1, TimePerQuantity = 1, Utilization = 1, OperationCount = 1 }));
        await db.SaveChangesAsync();

        var result = await scope.ServiceProvider.GetRequiredService<ProductCostingAnalysesService>().CalculateAsync(
            new ProductCostingAnalysisRequestDto { DocEntry = 99503, LineNumber = 1, From = day.AddDays(-1), To = DateTime.Today });

        // 30 TE + 5 TN for the one piece; the TH time counts only from extension 3.
        Assert.Equal(35m, Assert.Single(result.Positions).PlannedMinutes);
    }

    [Fact]
    public async Task A_components_goods_receipt_is_a_return_that_lowers_its_consumption()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        await using var tx = await db.Database.BeginTransactionAsync();
        var day = DateTime.Today.AddDays(-2);
        db.WorkOrders.Add(Blank(new WorkOrderDB { DocEntry = 99504, OrderDate = day }));
        db.WorkOrdersPositions.Add(new WorkOrderPositionDB { DocEntry = 99504, LineNumber = 1, ItemCode = "PC-TEST", QuantityPlanned = 1 });
        db.Items.Add(Blank(new ItemDB { ItemCode = "PC-COMP" }));
        // The planned material line sits on operation 10, the same operation the issue and the
        // receipt refer to.
        db.WorkOrderMaterials.Add(new WorkOrderMaterialDB { DocEntry = 99504, LineNumber = 1, BomLineId = 10, ItemCode = "PC-COMP",
            ConsumptionQuantity = 5, MaterialCost = 10 });
        db.GoodsIssueLines.Add(new GoodsIssueLineDB { DocEntry = 99504, LineNum = 0, ItemCode = "PC-COMP", Quantity = 5, StockPrice = 10,
            DocDate = day, WoId = 99504, WoPosId = 1, WoOperationId = 10 });
        db.GoodsReceiptLines.Add(new GoodsReceiptLineDB { DocEntry = 99504, LineNum = 0, ItemCode = "PC-COMP", Quantity = 2, StockPrice = 10,
            DocDate = day, WoId = 99504, WoPosId = 1, WoOperationId = 10 });
        await db.SaveChangesAsync();

        var result = await scope.ServiceProvider.GetRequiredService<ProductCostingAnalysesService>().CalculateAsync(
            new ProductCostingAnalysisRequestDto { DocEntry = 99504, LineNumber = 1, From = day.AddDays(-1), To = DateTime.Today });

        // 5 issued less 2 returned, at 10 each.
        Assert.Equal(30m, Assert.Single(result.Positions).MaterialFull);
    }

    [Fact]
    public async Task A_production_surcharge_counts_once_in_the_actual_marginal_cost_of_sales()
    {
        using var scope = Scope();
        var db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        await using var tx = await db.Database.BeginTransactionAsync();
        var day = DateTime.Today.AddDays(-2);
        db.WorkOrders.Add(Blank(new WorkOrderDB { DocEntry = 99505, OrderDate = day }));
        db.WorkOrdersPositions.Add(new WorkOrderPositionDB { DocEntry = 99505, LineNumber = 1, ItemCode = "PC-TEST", QuantityPlanned = 1 });
        // Material sum, a production surcharge of 10, the production cost sum and the cost of sales sum.
        db.WorkOrderCalculationSchemas.AddRange(
            Blank(new WorkOrderCalculationSchemaDB { DocEntry = 99505, LineNumber = 1, SortOrder = 10, Type = 200 }),
            Blank(new WorkOrderCalculationSchemaDB { DocEntry = 99505, LineNumber = 1, SortOrder = 20, Type = 2, Reference = 0,
                SumRange = 3, MarginalCostValue = 10, FullCostValue = 10 }),
            Blank(new WorkOrderCalculationSchemaDB { DocEntry = 99505, LineNumber = 1, SortOrder = 30, Type = 202, SumPriceType = "H" }),
            Blank(new WorkOrderCalculationSchemaDB { DocEntry = 99505, LineNumber = 1, SortOrder = 40, Type = 202, SumPriceType = "S" }));
        await db.SaveChangesAsync();

        var result = await scope.ServiceProvider.GetRequiredService<ProductCostingAnalysesService>().CalculateAsync(
            new ProductCostingAnalysisRequestDto { DocEntry = 99505, LineNumber = 1, From = day.AddDays(-1), To = DateTime.Today });

        // With no material or time booked, the surcharge of 10 is the only amount, so 20 in the S
        // sum would mean it had also been carried in through the H sum.
        var costOfSales = Assert.Single(result.Positions).SchemaLines.Single(l => l.Sort == 40);
        Assert.Equal(10m, costOfSales.ActualFull);
        Assert.Equal(10m, costOfSales.ActualMarginal);
    }

    [Fact]
    public async Task A_work_order_that_does_not_exist_is_reported_as_not_found()
    {
        using var scope = Scope();
        // Nothing is written here, so no transaction is needed; DocEntry 99599 is never seeded.
        await Assert.ThrowsAsync<EntityNotFoundException>(() => scope.ServiceProvider.GetRequiredService<ProductCostingAnalysesService>()
            .CalculateAsync(new ProductCostingAnalysisRequestDto { DocEntry = 99599, LineNumber = 0 }));
    }

    // The stand-in's header columns are NOT NULL like the company database's; the test fills them blank.
    private static T Blank<T>(T row)
    {
        // Uses the properties of the static type T, and only public writable strings that are
        // still null are set, so values a test already gave are kept.
        foreach (var p in typeof(T).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite && p.GetValue(row) is null))
            p.SetValue(row, "");
        return row;
    }

    private static IServiceScope Scope()
    {
        var services = new ServiceCollection();
        services.AddHttpContextAccessor();
        services.AddLogging();
        services.Configure<BeasDbOptions>(Settings.GetSection("Database"));
        services.AddDbContext<BeasDbContext>();
        services.AddScoped<TenantProvider>();
        // The analysis service is resolved from the container, so its settings dependency comes
        // through this registration.
        services.AddScoped<ISystemSettingsRepository, SystemSettingsService>();
        services.AddScoped<ProductCostingAnalysesService>();
        var scope = services.BuildServiceProvider().CreateScope();
        // The tenant is set before any test resolves the context from the scope; "SBODEMO" is the
        // fallback company.
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(Settings["STANDIN_COMPANY"] ?? "SBODEMO");
        return scope;
    }

    private static Dictionary<string, string?> StandInSettings()
    {
        var settings = new Dictionary<string, string?>();
        // Same lookup as in the costing tests: the first .run/standins.env found while walking up
        // from the output directory wins.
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
