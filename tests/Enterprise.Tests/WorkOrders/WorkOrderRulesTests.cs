using BeasBusiness.Data;
using BeasBusiness.Models.Item.OperationType;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.WorkOrder.WorkOrderConfigVarEntry;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Services.Implementations.Entities.WorkOrders;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace Enterprise.Tests.WorkOrders;

/// <summary>
/// Work-order rules on the company database as the web API joins it (PostgreSQL standing in for SAP HANA,
/// the demo company from scripts/test.sh); every test writes its own rows inside a transaction it rolls back.
/// </summary>
public class WorkOrderRulesTests
{
    private static readonly IConfiguration Settings = new ConfigurationBuilder()
        .AddInMemoryCollection(StandInSettings()).AddEnvironmentVariables().Build();

    private static readonly int DocEntry = 900_000 + Random.Shared.Next(90_000);

    [Fact]
    public async Task Dispatch_schedules_a_sub_assembly_backwards_so_it_ends_before_its_parent_starts()
    {
        await using var db = Company(out var scope);
        await using var tx = await db.Database.BeginTransactionAsync();
        var resource = "WOT" + DocEntry;
        var delivery = DateTime.Today.AddDays(30);
        db.Resources.Add(new ResourceDB { Code = resource, CapacityHoursPerDay = 8m, MachinePersonCount = 1m, Active = "J" });
        var top = Position(1, null, 0, delivery);
        top.QuantityWaste = 1m;
        db.WorkOrdersPositions.Add(top);
        db.WorkOrdersPositions.Add(Position(2, 1, 1, delivery));
        db.WorkOrderRoutings.Add(Operation(1, resource));
        db.WorkOrderRoutings.Add(Operation(2, resource));
        await db.SaveChangesAsync();
        db.ChangeTracker.Clear();

        var runner = new DispatchRunner(db, new DispatchPlanReader(db), new ResourceCalendarReader(db), NullLogger.Instance);
        var outcome = await runner.RunAsync(DocEntry, null);

        Assert.True(outcome.Scheduled, outcome.RefusalDetail);
        Assert.Equal(2, outcome.PositionsScheduled);
        var operations = await db.WorkOrderRoutings.AsNoTracking().Where(o => o.DocEntry == DocEntry).ToListAsync();
        var parent = operations.Single(o => o.LineNumber == 1);
        var child = operations.Single(o => o.LineNumber == 2);
        Assert.True(parent.EndDate <= delivery.AddDays(1), $"parent ends {parent.EndDate}");
        Assert.True(child.EndDate <= parent.StartDate, $"child ends {child.EndDate}, parent starts {parent.StartDate}");
        // One hour per piece: the top position makes its consumption and its waste, the sub-assembly one piece.
        Assert.Equal(120, (int)(parent.EndDate!.Value - parent.StartDate!.Value).TotalMinutes);
        Assert.Equal(60, (int)(child.EndDate!.Value - child.StartDate!.Value).TotalMinutes);
    }

    [Fact]
    public async Task Configuration_variables_refuse_a_missing_order_a_closed_position_and_a_variable_given_twice()
    {
        await using var db = Company(out var scope);
        await using var tx = await db.Database.BeginTransactionAsync();
        var service = new WorkOrderConfigVarEntriesService(db);
        WorkOrderConfigVarEntryDto Row(string id) => new() { DocEntry = 0, LineNumber = 0, VariableId = id, Entry = "1" };

        await Assert.ThrowsAsync<EntityNotFoundException>(() => service.ReplaceAsync(DocEntry, 0, [Row("a")]));

        var closedPosition = Position(1, null, 0, DateTime.Today);
        closedPosition.Closed = true;
        db.WorkOrdersPositions.AddRange(closedPosition, Position(2, null, 0, DateTime.Today));
        await db.SaveChangesAsync();
        var closed = await Assert.ThrowsAsync<RenrizaOperationException>(() => service.ReplaceAsync(DocEntry, 1, [Row("a")]));
        Assert.Equal(409, closed.StatusCode);

        await Assert.ThrowsAsync<InvalidOperationException>(() => service.ReplaceAsync(DocEntry, 2, [Row("a"), Row(" a")]));
        Assert.Single(await service.ReplaceAsync(DocEntry, 2, [Row("a")]));
    }

    [Fact]
    public async Task Planned_operation_times_scale_with_the_position_quantity_and_an_operation_type_without_time_has_none()
    {
        await using var db = Company(out var scope);
        await using var tx = await db.Database.BeginTransactionAsync();
        var noTime = "WOT" + DocEntry;
        db.OperationTypes.Add(new OperationTypeDB { Code = noTime, WithoutTime = 1 });
        var position = Position(1, null, 0, DateTime.Today);
        position.QuantityPlanned = 4m;
        db.WorkOrdersPositions.Add(position);
        var timed = Operation(1, "R1");
        timed.PlannedRunTime = 15m;
        var untimed = Operation(1, "R1");
        untimed.PosId = 20;
        untimed.OperationType = noTime;
        db.WorkOrderRoutings.AddRange(timed, untimed);
        await db.SaveChangesAsync();

        var times = await new WorkOrderRoutingsService(db).GetPlannedTimesAsync(DocEntry, 1);

        // 15 minutes per piece, for the 4 pieces the position plans.
        Assert.Equal(60m, times.Single(t => t.PosId == 10).PlannedMinutes);
        Assert.Null(times.Single(t => t.PosId == 20).PlannedMinutes);
    }

    private static WorkOrderPositionDB Position(int line, int? parent, short stage, DateTime delivery) => new()
    {
        DocEntry = DocEntry, LineNumber = line, ParentLineNumber = parent, Stage = stage, DeliveryDate = delivery,
        ItemCode = "WO-TEST-" + line, QuantityPlanned = 1m, QuantityConsumption = 1m, StartCapacityPlanning = 1
    };

    private static WorkOrderRoutingDB Operation(int line, string resource) => new()
    {
        DocEntry = DocEntry, LineNumber = line, PosId = 10, SortId = 10, ResourceId = resource,
        PlannedRunTime = 60m, QuantityPer = 1m, Utilization = 1m, Active = "J"
    };

    private static BeasDbContext Company(out IServiceScope scope)
    {
        var services = new ServiceCollection();
        services.AddHttpContextAccessor();
        services.Configure<BeasDbOptions>(Settings.GetSection("Database"));
        services.AddDbContext<BeasDbContext>();
        services.AddScoped<TenantProvider>();
        scope = services.BuildServiceProvider().CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(Settings["STANDIN_COMPANY"] ?? "SBODEMO");
        return scope.ServiceProvider.GetRequiredService<BeasDbContext>();
    }

    /// <summary>The stand-ins' settings as scripts/standins.sh wrote them (.run/standins.env), for runs outside test.sh.</summary>
    private static Dictionary<string, string?> StandInSettings()
    {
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
