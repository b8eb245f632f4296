/*
 * Loads a work order's dispatch data through the shared database context and computes
 * per-operation minute figures from it. ReadPositionsAsync returns the open, capacity-planned
 * positions of a document; ReadOperationsAsync then runs per position, reading the global sum-type
 * setup once, the operation rows, and that position's additional resources. For each operation it
 * queries booked time and combines routing times, quantities, efficiency and utilization into
 * target, reported and reserved minutes. Every query is no-tracking, so nothing read here is
 * attached to the context.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using BeasBusiness.Data;
using BeasBusiness.Models.ProductionTime;
using Microsoft.EntityFrameworkCore;

#nullable enable

namespace BeasBusiness.Others.WorkOrders;

internal sealed class DispatchPlanReader
{
    /// <summary>
    /// Setup keys must stay lowercase, because ReadSetupAsync lowercases the stored identifier
    /// before comparing it to these values.
    /// </summary>
    private const string SumTypeKey = "timetyp_sp";
    private const string CalculationMethodKey = "calcstdmtd";
    private readonly BeasDbContext beasContext;

    public DispatchPlanReader(BeasDbContext beasContext) => this.beasContext = beasContext;

    /// <summary>Reads the dispatch method setup. Missing or blank means the classic method.</summary>
    public async Task<bool> UsesLeadTimeMethodAsync(CancellationToken ct = default)
    {
        // ReadSetupAsync turns blank values into null, so only a stored "1" selects the lead-time
        // method; anything else, including a missing row, yields false.
        return await ReadSetupAsync(CalculationMethodKey, ct) == "1";
    }

    /// <summary>In-scope positions of the document, ordered level-by-level.</summary>
    public async Task<List<DispatchPosition>> ReadPositionsAsync(int docEntry, CancellationToken ct = default)
    {
        // Only positions that are not closed and are flagged for capacity planning with the value
        // 1 are read; every other position of the document is ignored.
        var rows = await beasContext.WorkOrdersPositions
            .AsNoTracking()
            .Where(p => p.DocEntry == docEntry && !p.Closed && p.StartCapacityPlanning == 1)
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

        // Sorting runs in memory after materialization because it uses DispatchPosition.Level;
        // line number breaks ties within a level. Null database values get defaults, a missing
        // delivery date becomes today, and consumption and waste are summed into a single
        // quantity.
        return rows
            .Select(p => new DispatchPosition(
                p.LineNumber,
                p.ParentLineNumber ?? 0,
                p.ParentOperationId ?? 0,
                p.Stage ?? (short)0,
                p.DeliveryDate ?? DateTime.Today,
                p.ItemCode ?? string.Empty,
                p.QuantityPlanned ?? 0m,
                (p.QuantityConsumption ?? 0m) + (p.QuantityWaste ?? 0m)))
            .OrderBy(p => p.Level)
            .ThenBy(p => p.LineNumber)
            .ToList();
    }

    /// <summary>Routing plus expected productive minutes per operation.</summary>
    public async Task<DispatchOperationSet> ReadOperationsAsync(
        int docEntry,
        DispatchPosition position,
        CancellationToken ct = default)
    {
        // Read once per call and applied to every operation of the position.
        var defaultSumType = await ReadSetupAsync(SumTypeKey, ct);

        // Rows without a positive operation id are skipped; order follows SortId, falling back to
        // the operation id, with the operation id breaking ties.
        var rows = await beasContext.WorkOrdersResourcesPositions
            .AsNoTracking()
            .Where(o => o.DocEntry == docEntry
                && o.LineNumber == position.LineNumber
                && o.ResPosId != null
                && o.ResPosId > 0)
            .OrderBy(o => o.SortId ?? o.ResPosId)
            .ThenBy(o => o.ResPosId)
            .Select(o => new
            {
                o.ResPosId,
                o.SortId,
                o.Resource,
                o.ItemCode,
                o.QuantityPerItem,
                o.QuantityPerTotal,
                o.TimePerQuantity,
                o.SumTimeHandling,
                o.SumTimeRun,
                o.SumTimeTeardown,
                o.SumTimeCapa,
                o.SumTimeConsumption,
                o.OperationCount,
                o.MatRunAfterEndPercent,
                o.TimeEfficiency,
                o.CalcTimeType,
                o.TimeUtilization,
                o.OverlapLimit,
                o.ConsumesNoTime,
                o.BomLink
            })
            .ToListAsync(ct);

        // Loaded once for the whole position so each operation needs only a dictionary lookup.
        var parallelByOperation = await ReadParallelResourcesAsync(docEntry, position.LineNumber, ct);

        var operations = new List<DispatchOperation>(rows.Count);
        foreach (var r in rows)
        {
            var posId = r.ResPosId ?? 0;
            // Issues one database query per operation inside the loop.
            var reportedMinutes = await ReportedMinutesAsync(docEntry, position.LineNumber, posId, ct);
            var targetMinutes = TargetMinutes(
                defaultSumType,
                r.SumTimeHandling,
                r.SumTimeRun,
                r.SumTimeTeardown,
                r.QuantityPerItem,
                position.Quantity,
                r.OperationCount,
                r.MatRunAfterEndPercent);

            // Operations with no additional resources leave parallel null.
            parallelByOperation.TryGetValue(posId, out var parallel);
            var timeFactor = TimeFactor(r.TimePerQuantity, r.TimeEfficiency);
            // Only CalcTimeType "D" gives the divided policy; any other value, including null,
            // gives parallel. SumTimeCapa is passed to ReservedMinutes as its setup minutes.
            operations.Add(new DispatchOperation(
                posId,
                r.SortId ?? posId,
                (r.Resource ?? string.Empty).Trim(),
                r.CalcTimeType == "D" ? DispatchReservationPolicy.Divided : DispatchReservationPolicy.Parallel,
                r.TimeUtilization ?? 1m,
                targetMinutes,
                reportedMinutes,
                r.ConsumesNoTime == 1,
                r.OverlapLimit ?? 0m,
                r.BomLink,
                r.SumTimeCapa ?? 0m,
                r.SumTimeConsumption ?? 0m,
                ReservedMinutes(targetMinutes, r.SumTimeCapa ?? 0m, r.TimeUtilization, timeFactor),
                timeFactor,
                r.QuantityPerItem ?? 1m,
                position.Quantity,
                parallel));
        }

        return new DispatchOperationSet(operations);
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
        // "N" and "E" count run time only, "P" takes the largest of the three times, and any other
        // value, including a missing setup, adds all three. Example: handling 5, run 2, teardown 3
        // with no setup gives 10.
        var totalPerUnit = sumType switch
        {
            "N" or "E" => run ?? 0m,
            "P" => Math.Max(run ?? 0m, Math.Max(handling ?? 0m, teardown ?? 0m)),
            _ => (handling ?? 0m) + (teardown ?? 0m) + (run ?? 0m),
        };
        // A null quantityPer is not equal to zero, so it divides by 1; only an explicit zero skips
        // the division. Example: quantity 50, quantityPer 10 gives 5.
        var conversion = quantityPer == 0m ? 1m : quantity / (quantityPer ?? 1m);
        var passes = operationCount == null || operationCount == 0m ? 1m : operationCount.Value;
        // The percent is applied as a multiplier, so 10 gives 1.1. Continuing the example: 10 × 5
        // × 1 pass × 1.1 = 55 minutes.
        var removal = 1m + (scrapPercent ?? 0m) / 100m;
        return totalPerUnit * conversion * passes * removal;
    }

    private static decimal TimeFactor(int? timePerQuantity, decimal? timeEfficiency)
    {
        var unitTime = timePerQuantity is null or 0 ? 1m : timePerQuantity.Value;
        // Efficiency is inverted, so 80 percent gives 1.25. A time-per-quantity of 2 then gives a
        // factor of 2.5. Null or zero in either input counts as 1.
        var efficiency = timeEfficiency == null || timeEfficiency == 0m ? 1m : 100m / timeEfficiency.Value;
        return unitTime * efficiency;
    }

    private static int ReservedMinutes(
        decimal targetMinutes,
        decimal setupMinutes,
        decimal? utilization,
        decimal timeFactor)
    {
        // Null, zero and negative utilization fall back to 1, so the division never divides by
        // zero.
        var utilizationPercentage = utilization is null or <= 0m ? 1m : utilization.Value;
        // Example: target 55 at utilization 0.5 gives 110, plus setup 11 gives 121, times factor
        // 1.25 gives 151.25, which rounds up to 152.
        return (int)decimal.Ceiling((targetMinutes / utilizationPercentage + setupMinutes) * timeFactor);
    }

    private async Task<int> ReportedMinutesAsync(int docEntry, int lineNumber, int posId, CancellationToken ct)
    {
        // Only bookings on the operation itself count, meaning those whose ResourcenposId is null
        // or 0, and only those whose Cancel is null or 0.
        var sum = await beasContext.ProductionTimes
            .AsNoTracking()
            .Where(t => t.BelnrId == docEntry
                && t.BelposId == lineNumber
                && t.PosId == posId
                && (t.ResourcenposId == null || t.ResourcenposId == 0)
                && (t.Cancel == null || t.Cancel == 0))
            .SumAsync(t => t.Zeit, ct);
        // Fractions are dropped toward zero, so 12.9 becomes 12.
        return (int)decimal.Truncate(sum);
    }

    private static string? FindUnportedFeature(
        int posId,
        bool consumesNoTime,
        decimal? overlapLimit,
        string? bomLink)
    {
        if (!consumesNoTime && (overlapLimit ?? 0m) != 0m)
        {
            return $"operation {posId} overlaps its successor (UEBLGRZ)";
        }
        if (!string.IsNullOrWhiteSpace(bomLink))
        {
            return $"operation {posId} waits on linked material (BOM_LINK)";
        }
        return null;
    }

    /// <summary>Every additional resource (tools and parallel person/machine), keyed by operation.</summary>
    private async Task<Dictionary<int, List<ParallelResource>>> ReadParallelResourcesAsync(
        int docEntry,
        int lineNumber,
        CancellationToken ct)
    {
        // Ordering by ParentId then RowId keeps each operation's list in row order after grouping.
        var rows = await beasContext.WorkOrdersParallelResources
            .AsNoTracking()
            .Where(r => r.DocEntry == docEntry && r.LineNumber == lineNumber)
            .OrderBy(r => r.ParentId).ThenBy(r => r.RowId)
            .Select(r => new
            {
                PosId = r.ParentId,
                r.ResourceType,
                r.ToolCode,
                r.Share,
                ResourceGroup = r.Resource == null ? null : r.Resource.ResourceGroup,
                ResourceActive = r.Resource == null ? null : r.Resource.Active,
                HasResourceMaster = r.Resource != null,
            })
            .ToListAsync(ct);

        // Unresolved group means free choice; it does not make the resource optional.
        return rows
            .GroupBy(r => r.PosId)
            .ToDictionary(
                g => g.Key,
                g => g.Select(row =>
                    {
                        // A missing type is treated as "W". Only type "A" uses its stored share,
                        // falling back to 100 when the share is null or zero, and only type "A"
                        // keeps a resource group, and only when its resource is marked active with
                        // "J".
                        var type = row.ResourceType ?? "W";
                        var automatic = type == "A";
                        return new ParallelResource(
                            (row.ToolCode ?? string.Empty).Trim(),
                            type,
                            automatic && row.Share is { } share && share != 0m ? share : 100m,
                            automatic && row.ResourceActive == "J" ? row.ResourceGroup : null,
                            row.HasResourceMaster);
                    })
                    .ToList());
    }

    private async Task<string?> ReadSetupAsync(string variableId, CancellationToken ct)
    {
        // The stored identifier is trimmed and lowercased before comparison, and only rows whose
        // user column is blank after trimming match. No ordering is applied, so if several rows
        // match, which one is returned is not fixed.
        var value = await beasContext.BeasSysSetup
            .AsNoTracking()
            .Where(s => s.VariableId.Trim().ToLower() == variableId && s.User.Trim() == "")
            .Select(s => s.Value)
            .FirstOrDefaultAsync(ct);
        // Whitespace-only values become null, and any other value is returned trimmed.
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
