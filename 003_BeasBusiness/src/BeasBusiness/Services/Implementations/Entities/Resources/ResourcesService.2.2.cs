/*
 * Selects resources for recalculation and builds a resource's dispatch list from planned
 * operations, allocated load and active downtimes. GetDispatchesAsync awaits several queries one
 * after another on the shared beasContext, then joins their results in memory. The join key is the
 * triple of document entry, line number and operation sequence. The query builders return
 * IQueryable without running it, so callers can still compose or execute them.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.OneProvider;
using BeasBusiness.Models.Operation;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources;

public partial class ResourcesService : IResourcesRepository
{
    /// <summary>
    /// Returns only each resource's code and group, read without change tracking.
    /// </summary>
    internal IQueryable<ResourceRecalcTarget> BuildRecalcTargetsQuery(IReadOnlyList<string> requestedCodes)
    {
        IQueryable<ResourceDB> query = beasContext.Resources
            .AsNoTracking();

        // An empty list means all resources with CapacityPlanning null or 1. A non-empty list
        // picks those codes whatever their CapacityPlanning value, so ["R1"] returns R1 even when
        // it is set to 0.
        query = requestedCodes.Count == 0
            ? query.Where(r => (r.CapacityPlanning ?? 1) == 1)
            : query.Where(r => requestedCodes.Contains(r.Code));

        return query.Select(r => new ResourceRecalcTarget
        {
            Code = r.Code,
            Group = r.Group
        });
    }

    public async Task<List<ResourceDispatchDto>> GetDispatchesAsync(string code)
    {
        List<ResourceDispatchDto> mainResourceOperations = await BuildMainResourceDispatchQuery(code)
            .ToListAsync();

        List<ResourceDispatchDto> toolResourceOperations = await BuildToolResourceDispatchQuery(code)
            .ToListAsync();

        List<ResourceDispatchDto> plannedInterruptions = await BuildPlannedInterruptionDispatchQuery(code)
            .ToListAsync();

        List<ResourceDispatchLoad> dispatchLoad = await BuildDispatchLoadQuery(code)
            .ToListAsync();

        // Converts summed allocation minutes to hours. For example, 90 minutes becomes 1.5m.
        Dictionary<(int DocEntry, int LineNumber, int OperationSequence), decimal> loadHoursByOperation = dispatchLoad
            .ToDictionary(
                l => (l.DocEntry, l.LineNumber, l.OperationSequence),
                l => l.Minutes / 60.0m);

        // Reported quantities are looked up only for documents that appear in main or tool
        // operations.
        List<int> runDocEntries = mainResourceOperations
            .Concat(toolResourceOperations)
            .Select(d => d.DocEntry)
            .Distinct()
            .ToList();

        Dictionary<(int DocEntry, int LineNumber, int OperationSequence), decimal> reportedQuantityByOperation;
        // With no documents, no reported-quantity query is issued and every lookup misses.
        if (runDocEntries.Count == 0)
        {
            reportedQuantityByOperation = new Dictionary<(int DocEntry, int LineNumber, int OperationSequence), decimal>();
        }
        else
        {
            List<ResourceDispatchReported> reportedRows = await BuildReportedQuantityQuery(runDocEntries)
                .ToListAsync();

            reportedQuantityByOperation = reportedRows
                .ToDictionary(
                    r => (r.DocEntry, r.LineNumber, r.OperationSequence),
                    r => r.Quantity);
        }

        // Only main and tool operations are enriched here. Downtimes keep the values set in their
        // projection.
        foreach (ResourceDispatchDto item in mainResourceOperations.Concat(toolResourceOperations))
        {
            // A null internal sequence is looked up as operation 0. A missing load leaves
            // TimeHours null rather than 0.
            item.TimeHours = loadHoursByOperation.TryGetValue((item.DocEntry, item.LineNumber, item.OperationSequenceInternal ?? 0), out decimal loadHours)
                ? loadHours
                : null;

            item.ReportedQuantity = reportedQuantityByOperation.TryGetValue((item.DocEntry, item.LineNumber, item.OperationSequenceInternal ?? 0), out decimal reported)
                ? reported
                : null;

            // A null Quantity counts as 0. For example, 10 ordered with 4 reported gives 6, and
            // with nothing reported the open quantity stays null.
            item.OpenQuantity = item.ReportedQuantity.HasValue
                ? item.Quantity.GetValueOrDefault() - item.ReportedQuantity.GetValueOrDefault()
                : null;

            // The trimmed text sequence wins; otherwise the internal number is shown as text, for
            // example 20 becomes "20".
            item.OperationSequence = !string.IsNullOrWhiteSpace(item.OperationSequence)
                ? item.OperationSequence.Trim()
                : item.OperationSequenceInternal?.ToString();
        }

        // Main operations come first, then tool operations, then planned interruptions.
        return mainResourceOperations
            .Concat(toolResourceOperations)
            .Concat(plannedInterruptions)
            .ToList();
    }

    /// <summary>
    /// Maps active downtimes of type "resource" into dispatch rows. Document and line are 0, the
    /// reason id is carried in SalesOrder, and the internal number serves as the sequence.
    /// </summary>
    internal IQueryable<ResourceDispatchDto> BuildPlannedInterruptionDispatchQuery(string code)
    {
        return beasContext.ResourceDowntimes
            .AsNoTracking()
            .Where(d => d.ResourceCode == code && d.ResourceType == "resource" && d.StatusId == 1)
            .Select(d => new ResourceDispatchDto
            {
                DocEntry = 0,
                LineNumber = 0,
                OperationSequence = null,
                OperationSequenceInternal = d.InternalNumber,
                Resource = d.ResourceCode,
                Description = d.ReasonInfo,
                SalesOrder = d.ReasonId == null ? null : d.ReasonId.Trim(),
                TimeHours = 0m,
                TotalStartDate = d.DateFrom,
                StartDate = d.DateFrom,
                EndDate = d.DateTo,
                TotalEndDate = d.DateTo
            });
    }

    /// <summary>
    /// Sums allocation minutes per document, position and operation, counting null minutes as 0.
    /// </summary>
    internal IQueryable<ResourceDispatchLoad> BuildDispatchLoadQuery(string code)
    {
        return beasContext.ResourceAllocations
            .AsNoTracking()
            .Where(re => re.Resource == code && re.Type == "" && re.ResourceType == "A"
                         && re.DocumentId != null && re.DocumentPositionId != null && re.PositionId != null)
            .GroupBy(re => new
            {
                D = re.DocumentId!.Value,
                L = re.DocumentPositionId!.Value,
                P = re.PositionId!.Value
            })
            .Select(g => new ResourceDispatchLoad
            {
                DocEntry = g.Key.D,
                LineNumber = g.Key.L,
                OperationSequence = g.Key.P,
                Minutes = g.Sum(re => re.TimeMinutes ?? 0)
            });
    }
}
