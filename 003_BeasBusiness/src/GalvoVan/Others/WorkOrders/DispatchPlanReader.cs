using BeasBusiness.Data;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.WorkOrders;

/// <summary>
/// Reads the work order positions, setup values and reported times that
/// dispatch planning works on.
/// </summary>
internal sealed class DispatchPlanReader
{
    private const string SumTypeKey = "timetyp_sp";

    /// <summary>
    /// The setup variable that selects the calculation method; <c>1</c> is the
    /// lead time method.
    /// </summary>
    private const string CalculationMethodKey = "calcstdmtd";

    private readonly BeasDbContext beasContext;

    // The reported time of a work order, read once per reader.
    private readonly Dictionary<int, Dictionary<(int Line, int Operation), decimal>> reportedByWorkOrder = new();

    public DispatchPlanReader(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>Whether the setup selects the lead time method.</summary>
    public async Task<bool> UsesLeadTimeMethodAsync(CancellationToken ct = default)
        => await ReadSetupAsync(CalculationMethodKey, ct) == "1";

    /// <summary>The schedulable positions - open positions that take part in capacity planning.</summary>
    public async Task<List<DispatchPosition>> ReadPositionsAsync(int docEntry, CancellationToken ct = default)
    {
        var rows = await beasContext.WorkOrdersPositions.AsNoTracking()
            .Where(p => p.DocEntry == docEntry && !p.Closed
                        && p.StartCapacityPlanning == 1)
            .Select(p => new
            {
                p.LineNumber,
                p.ParentLineNumber,
                p.ParentOperationId,
                p.Stage,
                p.DeliveryDate,
                p.ItemCode,
                p.QuantityPlanned,
                p.QuantityConsumption,
                p.QuantityWaste
            })
            .ToListAsync(ct);

        return rows
            .Select(p => new DispatchPosition(
                p.LineNumber,
                p.ParentLineNumber ?? 0,
                p.ParentOperationId ?? 0,
                p.Stage ?? 0,
                p.DeliveryDate ?? DateTime.Today,
                p.ItemCode ?? string.Empty,
                p.QuantityPlanned ?? 0m,
                (p.QuantityConsumption ?? 0m) + (p.QuantityWaste ?? 0m)))
            .OrderBy(p => p.Level)
            .ThenBy(p => p.LineNumber)
            .ToList();
    }

    /// <summary>
    /// The routing of a position in SortId order, each operation with the minutes it reserves, or
    /// the refusal for the first operation that uses something this planning doesn't handle.
    /// </summary>
    public async Task<DispatchOperationSet> ReadOperationsAsync(int docEntry, DispatchPosition position, CancellationToken ct = default)
    {
        var sumType = await ReadSetupAsync(SumTypeKey, ct);
        var rows = await beasContext.WorkOrderRoutings.AsNoTracking()
            .Where(o => o.DocEntry == docEntry && o.LineNumber == position.LineNumber)
            .OrderBy(o => o.SortId ?? o.PosId).ThenBy(o => o.PosId)
            .Select(o => new
            {
                o.PosId, o.SortId, o.ResourceId, o.Description, o.HandlingTime, o.PlannedRunTime, o.TeardownTime,
                o.PlannedSetupTime, o.Utilization, o.OperationCount, o.QuantityPer, o.TimePerQuantity, o.ScrapPercent,
                o.OverlapLimit, o.BomLink, o.MultiMachineAllocation, o.MultiMachineAllocationQty, o.Closed, o.Bde,
                WithoutTime = beasContext.OperationTypes.Any(t => t.Code == o.OperationType && t.WithoutTime == 1),
                ResourceGroup = o.Resource == null ? null : o.Resource.Group,
                PoolLimit = o.Resource == null ? null : o.Resource.PoolLimit,
                ApsView = o.Resource == null ? null : o.Resource.ApsView,
                TransitDays = o.Resource == null ? null : o.Resource.TransitionTime,
                TimeEfficiency = o.Resource == null ? null : o.Resource.TimeEfficiency,
                CapacityCheck = o.Resource == null ? null : o.Resource.CapacityCheckLimit,
                Outsourcing = o.Resource == null ? null : o.Resource.Outsourcing
            })
            .ToListAsync(ct);

        var parallelByOperation = await ReadParallelResourcesAsync(docEntry, position.LineNumber, ct);
        var operations = new List<DispatchOperation>(rows.Count);
        foreach (var r in rows)
        {
            var unported = FindUnportedFeature(r.PosId, r.WithoutTime, r.OverlapLimit, r.BomLink);
            if (unported != null)
                return new DispatchOperationSet([], DispatchRefusal.UnportedFeature, $"position {position.LineNumber}: {unported}");

            var target = TargetMinutes(sumType, r.HandlingTime, r.PlannedRunTime, r.TeardownTime, r.QuantityPer,
                position.OperationQuantity, r.OperationCount, r.ScrapPercent);
            var setup = r.PlannedSetupTime ?? 0m;
            // The operation takes its reserved minutes on the calendar: target and setup together.
            var reserved = ReservedMinutes(target, setup, r.Utilization, TimeFactor(r.TimePerQuantity, r.TimeEfficiency));
            parallelByOperation.TryGetValue(r.PosId, out var parallel);
            operations.Add(new DispatchOperation(
                new SchedulingOperation(r.PosId, r.SortId ?? r.PosId, (r.ResourceId ?? string.Empty).Trim(),
                    reserved - setup, setup, r.TransitDays ?? 0m, r.WithoutTime, r.Outsourcing == "J", r.CapacityCheck == "J",
                    MultiMachineAllocation.From(r.MultiMachineAllocation, r.MultiMachineAllocationQty), parallel),
                r.Description ?? string.Empty, r.ResourceGroup ?? string.Empty, r.PoolLimit ?? 0, r.ApsView,
                r.Bde == "J", r.Closed));
        }
        return new DispatchOperationSet(operations, DispatchRefusal.None, string.Empty);
    }

    /// <summary>Every additional resource (tools and parallel person/machine) of the routing, keyed by operation.</summary>
    private async Task<Dictionary<int, List<ParallelResource>>> ReadParallelResourcesAsync(int docEntry, int lineNumber, CancellationToken ct)
    {
        var rows = await beasContext.WorkOrderRoutingTools.AsNoTracking()
            .Where(r => r.DocEntry == docEntry && r.LineNumber == lineNumber)
            .OrderBy(r => r.PosId).ThenBy(r => r.ToolPositionId)
            .Select(r => new
            {
                r.PosId, r.ResourceType, r.ToolCode, r.Share,
                ResourceGroup = r.Resource == null ? null : r.Resource.Group,
                ResourceActive = r.Resource == null ? null : r.Resource.Active,
                ResourceCode = r.Resource == null ? null : r.Resource.Code
            })
            .ToListAsync(ct);

        // A missing type counts as a tool; share and group are only kept for a resource ("A").
        return rows.GroupBy(r => r.PosId).ToDictionary(g => g.Key, g => g.Select(row =>
        {
            var type = row.ResourceType ?? ParallelResource.TypeTool;
            var isResource = type == ParallelResource.TypeResource;
            return new ParallelResource((row.ToolCode ?? string.Empty).Trim(), type,
                isResource && row.Share is { } share && share != 0m ? share : 100m,
                isResource && row.ResourceActive == "J" ? row.ResourceGroup ?? string.Empty : string.Empty,
                row.ResourceCode != null);
        }).ToList());
    }

    private static decimal TargetMinutes(
        string? sumType,
        decimal? handling,
        decimal? run,
        decimal? teardown,
        decimal? quantityPer,
        decimal quantity,
        decimal? operationCount,
        decimal? scrapPercent)
    {
        var h = handling ?? 0;
        var r = run ?? 0;
        var t = teardown ?? 0;

        var raw = sumType switch
        {
            // Parallel times - the longest of the three counts.
            "P" => Math.Max(r, Math.Max(h, t)),
            "N" or "E" => r,
            _ => h + t + r
        };

        // A zero quantity per unit counts as 1. For example, 10 pieces at 4 per unit give a
        // multiplier of 2.5.
        var multiplier = quantity / (quantityPer is null or 0 ? 1m : quantityPer.Value);
        // A missing or zero operation count counts as one operation, so the target never collapses
        // to zero.
        var operations = operationCount == 0 || operationCount is null ? 1m : operationCount.Value;

        // The scrap percentage adds to the target minutes.
        var scrap = 1m + (scrapPercent ?? 0m) / 100m;

        // Example: 6 minutes with multiplier 2.5, one operation and 10% scrap gives 6 × 2.5 × 1 ×
        // 1.1 = 16.5 minutes.
        return raw * multiplier * operations * scrap;
    }

    // The target minutes over the utilization plus the setup, scaled by the
    // time factor and rounded up to whole minutes.
    private static int ReservedMinutes(decimal targetMinutes, decimal setupMinutes, decimal? utilization, decimal timeFactor)
    {
        // A missing, zero or negative utilization counts as full utilization. This guards the
        // division below.
        var effective = utilization is null or <= 0 ? 1m : utilization.Value;
        // Example: 16.5 target minutes at 0.75 utilization plus 3 setup minutes gives 25. With
        // factor 1.2 that is 30, already whole.
        return (int)decimal.Ceiling((targetMinutes / effective + setupMinutes) * timeFactor);
    }

    /// <summary>The time factor of a track.</summary>
    private static decimal TimeFactor(int? timePerQuantity, decimal? timeEfficiency)
    {
        // A missing or zero time per quantity counts as 1. The null check comes first, so the
        // forced Value is only read when a value is present.
        var quantity = (timePerQuantity ?? 0) == 0 ? 1m : timePerQuantity!.Value;
        // Efficiency is a percentage and acts inversely. For example, 80 gives a factor of 1.25.
        var efficiency = timeEfficiency == 0 || timeEfficiency is null ? 1m : 100m / timeEfficiency.Value;
        return quantity * efficiency;
    }

    /// <summary>
    /// The minutes a work order has been reported on an operation, by its line number
    /// and operation identifier - zero where nothing was booked yet.
    /// </summary>
    private async Task<int> ReportedMinutesAsync(int docEntry, int lineNumber, int posId, CancellationToken ct)
    {
        // The first call for a work order loads all of its operations in one query. Later calls
        // read the cache, so bookings made after that stay unseen for the life of this reader.
        if (!reportedByWorkOrder.TryGetValue(docEntry, out var byOperation))
        {
            var rows = await ReportedMinutesByOperation(beasContext, docEntry).ToListAsync(ct);
            // ToDictionary throws on a duplicate key. The grouping by line and operation yields
            // each pair once.
            byOperation = rows.ToDictionary(r => (r.LineNumber, r.PosId), r => r.Minutes);
            reportedByWorkOrder[docEntry] = byOperation;
        }

        // Minutes are truncated toward zero, not rounded: 12.9 reported minutes count as 12. An
        // operation with no bookings reads as 0.
        return (int)decimal.Truncate(byOperation.GetValueOrDefault((lineNumber, posId)));
    }

    /// <summary>The reported minutes per operation - not cancelled bookings off the work orders.</summary>
    internal static IQueryable<ReportedOperationMinutes> ReportedMinutesByOperation(BeasDbContext context, int docEntry)
        => context.ProductionTimes.AsNoTracking()
            .Where(t => t.BelnrId == docEntry && (t.ResourcenposId == null || t.ResourcenposId == 0)
                        && (t.Cancel == null || t.Cancel == 0))
            .GroupBy(t => new { t.BelposId, t.PosId })
            .Select(g => new ReportedOperationMinutes
            {
                LineNumber = g.Key.BelposId,
                PosId = g.Key.PosId,
                Minutes = g.Sum(t => t.Zeit)
            });

    // A read model for the reported time, not a production times entry.
    internal sealed class ReportedOperationMinutes
    {
        public int LineNumber { get; init; }
        public int PosId { get; init; }
        public decimal Minutes { get; init; }
    }

    /// <summary>
    /// Returns a description of the first feature found that this planning doesn't handle, or null
    /// when there is none. The overlap limit is only checked for operations that consume time.
    /// </summary>
    private static string? FindUnportedFeature(int posId, bool consumesNoTime, decimal? overlapLimit, string? bomLink)
    {
        if (!consumesNoTime && (overlapLimit ?? 0) != 0)
            return $"operation {posId} overlaps its successor (UEBLGRZ)";
        if (!string.IsNullOrWhiteSpace(bomLink))
            return $"operation {posId} waits on linked material (BOM_LINK)";
        return null;
    }

    /// <summary>Reads a setup variable - an empty value counts absent.</summary>
    private async Task<string?> ReadSetupAsync(string variableId, CancellationToken ct)
    {
        // Only the entry with a blank user is read. The variable id is compared trimmed and
        // lowercased, so the keys passed in must already be lowercase.
        var value = await beasContext.BeasSysSetup
            .AsNoTracking()
            .Where(s => s.VariableId.Trim().ToLower() == variableId && s.User.Trim() == "")
            .Select(s => s.Value)
            .FirstOrDefaultAsync(ct);
        // A whitespace value is returned as null, so callers can't tell it from a missing entry.
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
