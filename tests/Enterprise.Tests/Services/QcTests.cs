/*
 * Tests the QC services against the company database. Each test seeds orders, samples, lines,
 * batches or plans inside WithDb's uncommitted transaction, then reads or acts through one
 * service. Order, Sample and Line build rows for item T_QCITEM and batch T_LOT1 that agree on
 * ChargeId and DocumentNumber 1, which is how samples and lines belong to an order. AddBatchStock
 * adds the item, its batch and stock in three warehouses, one of them empty, and leaves saving to
 * the caller.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderLine;
using BeasBusiness.Models.QcOrder.QcOrderMeasurement;
using BeasBusiness.Models.QcReference;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Implementations.Entities.QcBatchesToVerify;
using BeasBusiness.Services.Implementations.Entities.QcInspectionPlans;
using BeasBusiness.Services.Implementations.Entities.QcOrderBatchOptions;
using BeasBusiness.Services.Implementations.Entities.QcOrderBatchWarehouses;
using BeasBusiness.Services.Implementations.Entities.QcOrders;
using BeasBusiness.Services.Implementations.Entities.QcSamples;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.Services;

/// <summary>
/// The QC services on the demo company that scripts/test.sh brings up; each test writes inside a
/// transaction that is rolled back. Services whose tested calls never reach SAP get no client.
/// </summary>
public class QcTests
{
    private const string Item = "T_QCITEM";
    private const string Batch = "T_LOT1";

    /// <summary>
    /// Same layering as the other suites: standins.env values first, overridden by environment
    /// variables.
    /// </summary>
    private static readonly IConfiguration Settings = new ConfigurationBuilder()
        .AddInMemoryCollection(StandInSettings())
        .AddEnvironmentVariables()
        .Build();

    /// <summary>
    /// The three samples differ in flag and release, and the order must read back counting exactly
    /// one as ok, one as error and one as open.
    /// </summary>
    [Fact]
    public async Task An_order_is_read_back_with_its_sample_counts()
    {
        await WithDb(async db =>
        {
            var order = Order("T_C1", 990001);
            db.QcOrders.Add(order);
            db.QcOrderMeasurements.AddRange(Sample("T_C1", "S1", release: 1, flag: "F"), Sample("T_C1", "S2", release: null, flag: "E"), Sample("T_C1", "S3", release: null, flag: "O"));
            await db.SaveChangesAsync();

            var read = await new QcOrdersService(db, null!).Get().SingleAsync(o => o.ChargeId == "T_C1");

            Assert.Equal(Item, read.ItemCode);
            Assert.Equal((1, 1, 1), (read.SampleOk, read.SampleError, read.SampleOpen));
        });
    }

    /// <summary>
    /// T_C2 points at T_PLAN, which exists with an empty CustomerId. T_C3 points at T_NOPLAN, which
    /// has no plan row, so only T_C2 is listed. Its three lines give one open and one error measure
    /// point, plus two open release points, matching the two lines with no Release.
    /// </summary>
    [Fact]
    public async Task Samples_list_only_orders_with_a_general_plan_and_count_their_points()
    {
        await WithDb(async db =>
        {
            db.QcInspectionPlans.Add(new QcInspectionPlanDB { ItemCode = "T_PLAN", CustomerId = "" });
            var planned = Order("T_C2", 990002, plan: "T_PLAN");
            db.QcOrders.AddRange(planned, Order("T_C3", 990003, plan: "T_NOPLAN"));
            db.QcOrderMeasurements.AddRange(Sample("T_C2", "0", null, "O"), Sample("T_C3", "0", null, "O"));
            // Line also sets the QcOrder navigation to planned, so the lines attach to that order
            // on save.
            db.QcOrderLines.AddRange(Line(planned, 1, ok: "J", release: 1), Line(planned, 2, ok: "N", release: null), Line(planned, 3, ok: null, release: null));
            await db.SaveChangesAsync();

            // The StartsWith filter keeps the company's own samples out of the single-row
            // assertion.
            var samples = await new QcSamplesService(db, null!).Get().Where(s => s.ChargeId.StartsWith("T_C")).ToListAsync();

            var sample = Assert.Single(samples);
            Assert.Equal("T_C2", sample.ChargeId);
            Assert.Equal((1, 1, 2), (sample.OpenMeasurePoints, sample.ErrorMeasurePoints, sample.OpenReleasePoints));
        });
    }

    /// <summary>
    /// ClosedFlag "J" closes the order. The release is refused with a message containing "Closed",
    /// before the null second dependency is ever used.
    /// </summary>
    [Fact]
    public async Task Releasing_a_sample_of_a_closed_order_is_refused()
    {
        await WithDb(async db =>
        {
            var order = Order("T_C4", 990004);
            order.ClosedFlag = "J";
            db.QcOrders.Add(order);
            db.QcOrderMeasurements.Add(Sample("T_C4", "S1", null, "F"));
            await db.SaveChangesAsync();

            var refusal = await Assert.ThrowsAsync<InvalidOperationException>(() => new QcSamplesService(db, null!).ReleaseAsync("T_C4", 1, "S1", "tester"));

            Assert.Contains("Closed", refusal.Message);
        });
    }

    /// <summary>
    /// The order's ChargeId is "B:" plus the batch name, and Get takes its DocEntry 990005. Only
    /// warehouses holding stock come back: T_QCW with 7 and T_STD with 3, while T_EMPTY with 0 is
    /// left out.
    /// </summary>
    [Fact]
    public async Task Batch_warehouses_give_the_orders_batch_stock_per_warehouse_holding_some()
    {
        await WithDb(async db =>
        {
            AddBatchStock(db, status: "0");
            db.QcOrders.Add(Order("B:" + Batch, 990005));
            await db.SaveChangesAsync();

            var rows = await new QcOrderBatchWarehousesService(db).Get(990005).ToListAsync();

            Assert.Equal(["T_QCW", "T_STD"], rows.Select(r => r.WhsCode));
            Assert.Equal(7m, rows[0].Quantity);
        });
    }

    /// <summary>
    /// Status "2" blocks the batch. With no QC reference, both stocked warehouses list with
    /// QcOrderGeneration 1 and Ok 0. A reference assigning a plan to the item turns Ok to 1. Once
    /// an order keyed "B:T_LOT1" exists, both values drop to 0 and QcOrderKey names it. The same
    /// service is queried three times, and each ToListAsync reads the rows saved so far.
    /// </summary>
    [Fact]
    public async Task A_blocked_batch_without_order_is_offered_for_creation_only_when_a_plan_is_assigned()
    {
        await WithDb(async db =>
        {
            AddBatchStock(db, status: "2");
            await db.SaveChangesAsync();
            var service = new QcBatchesToVerifyService(db);

            var unplanned = await service.Get().Where(r => r.ItemCode == Item).ToListAsync();
            db.QcReferences.Add(new QcReferenceDB { Number = 990001, ItemCode = Item, InspectionPlanId = "T_PLAN" });
            await db.SaveChangesAsync();
            var planned = await service.Get().Where(r => r.ItemCode == Item).ToListAsync();
            db.QcOrders.Add(Order("B:" + Batch, 990006));
            await db.SaveChangesAsync();
            var ordered = await service.Get().Where(r => r.ItemCode == Item).ToListAsync();

            // Two rows rather than three, because the zero-quantity T_EMPTY row is not offered.
            Assert.Equal(2, unplanned.Count);
            Assert.All(unplanned, r => Assert.Equal((1, 0), (r.QcOrderGeneration, r.Ok)));
            Assert.All(planned, r => Assert.Equal(1, r.Ok));
            Assert.All(ordered, r => Assert.Equal((0, 0, "B:" + Batch), (r.QcOrderGeneration, r.Ok, r.QcOrderKey)));
        });
    }

    /// <summary>
    /// With Type "C", BaseOrder T_REF appears as the single batch option. A blank batch name is
    /// rejected with ValidationException before any lookup.
    /// </summary>
    [Fact]
    public async Task Batch_status_changes_need_a_name_and_refuse_batches_not_of_the_order()
    {
        await WithDb(async db =>
        {
            var order = Order("T_C7", 990007);
            order.Type = "C";
            order.BaseOrder = "T_REF";
            db.QcOrders.Add(order);
            await db.SaveChangesAsync();
            var service = new QcOrderBatchOptionsService(db, null!, null!);

            var options = await service.GetAsync(990007);
            await Assert.ThrowsAsync<ValidationException>(() => service.SetBlockedAsync(990007, [" "], true));
            // The base order reference is listed but has no AbsEntry, so it cannot be patched.
            var unknown = await Assert.ThrowsAsync<KeyNotFoundException>(() => service.SetBlockedAsync(990007, ["T_REF"], true));

            Assert.Equal("T_REF", Assert.Single(options).DistNumber);
            Assert.Contains("T_REF", unknown.Message);
        });
    }

    /// <summary>
    /// Both plans have an empty CustomerId, but only T_PLAN is named by a QcReference, so only it
    /// reads Reference true.
    /// </summary>
    [Fact]
    public async Task A_plan_named_by_a_qc_reference_reads_as_referenced()
    {
        await WithDb(async db =>
        {
            db.QcInspectionPlans.AddRange(new QcInspectionPlanDB { ItemCode = "T_PLAN", CustomerId = "" }, new QcInspectionPlanDB { ItemCode = "T_FREE", CustomerId = "" });
            db.QcReferences.Add(new QcReferenceDB { Number = 990002, ItemCode = Item, InspectionPlanId = "T_PLAN" });
            await db.SaveChangesAsync();

            var plans = await new QcInspectionPlansService(db).Get().Where(p => p.ItemCode == "T_PLAN" || p.ItemCode == "T_FREE").OrderBy(p => p.ItemCode).ToListAsync();

            Assert.Equal([("T_FREE", false), ("T_PLAN", true)], plans.Select(p => (p.ItemCode, p.Reference)));
        });
    }

    /// <summary>
    /// Adds batch 990001 and three warehouse rows sharing its ItemCode and SysNumber 1, with
    /// quantities 7, 3 and 0. The status argument becomes the batch Status.
    /// </summary>
    private static void AddBatchStock(BeasDbContext db, string status)
    {
        db.Items.Add(new ItemDB { ItemCode = Item, ItemName = "qc item" });
        db.BatchNumbers.Add(new BatchNumberDB { AbsEntry = 990001, ItemCode = Item, SysNumber = 1, DistNumber = Batch, Status = status });
        db.BatchNumberWarehouses.AddRange(
            new BatchNumberWarehouseDB { AbsEntry = 990001, ItemCode = Item, SysNumber = 1, WhsCode = "T_QCW", Quantity = 7 },
            new BatchNumberWarehouseDB { AbsEntry = 990002, ItemCode = Item, SysNumber = 1, WhsCode = "T_STD", Quantity = 3 },
            new BatchNumberWarehouseDB { AbsEntry = 990003, ItemCode = Item, SysNumber = 1, WhsCode = "T_EMPTY", Quantity = 0 });
    }

    /// <summary>
    /// Builds an open order (ClosedFlag "N") at NodeId "0". The optional plan goes into
    /// InspectionOrder, which the samples test uses to point orders at plans.
    /// </summary>
    private static QcOrderDB Order(string chargeId, int docEntry, string? plan = null) => new()
    {
        ChargeId = chargeId,
        DocumentNumber = 1,
        NodeId = "0",
        DocEntry = docEntry,
        ItemCode = Item,
        BatchNumber = Batch,
        InspectionOrder = plan,
        ClosedFlag = "N",
    };

    /// <summary>
    /// Builds a measurement row keyed like an order by ChargeId and DocumentNumber 1; nodeId names
    /// the sample.
    /// </summary>
    private static QcOrderMeasurementDB Sample(string chargeId, string nodeId, int? release, string flag) => new()
    {
        ChargeId = chargeId,
        DocumentNumber = 1,
        NodeId = nodeId,
        Release = release,
        InspectionFlag = flag,
    };

    /// <summary>
    /// Copies ChargeId and NodeId from the order and sets the navigation, so the line belongs to
    /// that order.
    /// </summary>
    private static QcOrderLineDB Line(QcOrderDB order, int position, string? ok, int? release) => new()
    {
        ChargeId = order.ChargeId,
        DocumentNumber = 1,
        NodeId = order.NodeId,
        QcOrder = order,
        PositionId = position,
        Ok = ok,
        Release = release,
    };

    /// <summary>
    /// The tenant is set on the scoped TenantProvider before the context is resolved from the same
    /// scope. Disposing the uncommitted transaction discards all seeded rows.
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
        // Reads only the first standins.env found walking up from the binaries. Keys split at the
        // first '=' with "__" turned into ":", and the dictionary is empty when no file exists.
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
