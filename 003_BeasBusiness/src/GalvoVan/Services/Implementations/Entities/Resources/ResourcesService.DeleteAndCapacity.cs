/*
 * Deletes a resource, rebuilds resource capacity calendars singly or in bulk, and assembles a
 * resource's dispatch list. Deletion first runs usage checks against operations, routings, time
 * receipts and routing tools, then stages removal of dependent rows and commits them with the
 * resource in one save before re-aggregating its group. Both recalculation paths call
 * calendarService to regenerate and then recompute each resource over a window that runs from the
 * given date to the horizon end. Dispatches come from separate queries and are joined in memory
 * with load hours and reported quantities keyed by document entry, line and operation sequence.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL;
using BeasBusiness.Models.Operation;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Resource.MaintenanceObject;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Models.Resource.ResourcePlanning;
using BeasBusiness.Models.Resource.TransitTime;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeStamp;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources;

public partial class ResourcesService : IResourcesRepository
{
    /// <summary>
    /// Checks run in order and the first match throws, naming that one referencing table, so a
    /// resource used in several places reports only the first. Nothing is staged before the checks
    /// pass.
    /// </summary>
    public async Task DeleteAsync(string code)
    {
        var dbEntity = await beasContext.Resources
            .FirstOrDefaultAsync(x => x.Code == code);

        if (dbEntity == null)
        {
            throw new EntityNotFoundException("RESOURCE", new object[] { code });
        }

        if (await beasContext.Operations
            .AnyAsync(o => o.ResourceId == code))
        {
            throw new EntityInUseException("RESOURCE", new object[] { code }, new[] { "OPERATION" });
        }

        if (await beasContext.ItemRoutings
            .AnyAsync(o => o.ResourceCode == code))
        {
            throw new EntityInUseException("RESOURCE", new object[] { code }, new[] { "ITEM_ROUTING_LINE" });
        }

        if (await beasContext.WorkOrderRoutings
            .AnyAsync(o => o.ResourceId == code))
        {
            throw new EntityInUseException("RESOURCE", new object[] { code }, new[] { "WORK_ORDER_OPERATION" });
        }

        if (await beasContext.WorkOrderTimeStamps
            .AnyAsync(t => t.ResourceId == code))
        {
            throw new EntityInUseException("RESOURCE", new object[] { code }, new[] { "TIME_RECEIPT" });
        }

        if (await beasContext.ItemRoutingTools
            .AnyAsync(t => t.ToolCode == code))
        {
            throw new EntityInUseException("RESOURCE", new object[] { code }, new[] { "ITEM_ROUTING_RESOURCE" });
        }

        if (await beasContext.WorkOrderRoutingTools
            .AnyAsync(t => t.ToolCode == code))
        {
            throw new EntityInUseException("RESOURCE", new object[] { code }, new[] { "WORK_ORDER_OPERATION_RESOURCE" });
        }

        // Transit times are matched in both directions. Every RemoveRange below only stages
        // deletions; they reach the database together with the resource in the single
        // SaveChangesAsync.
        var transitTimes = await beasContext.TransitTimes
            .Where(t => t.DestinationResourceId == code || t.SourceResourceId == code)
            .ToListAsync();
        beasContext.TransitTimes.RemoveRange(transitTimes);

        var resourceDowntimes = await beasContext.ResourceDowntimes
            .Where(d => d.ResourceCode == code)
            .ToListAsync();
        beasContext.ResourceDowntimes.RemoveRange(resourceDowntimes);

        var resourceConsumables = await beasContext.ResourceConsumables
            .Where(c => c.AplatzId == code)
            .ToListAsync();
        beasContext.ResourceConsumables.RemoveRange(resourceConsumables);

        var resourceCalendars = await beasContext.ResourceCalendars
            .Where(c => c.Resource == code)
            .ToListAsync();
        beasContext.ResourceCalendars.RemoveRange(resourceCalendars);

        var resourcePlannings = await beasContext.ResourcePlannings
            .Where(p => p.Resource == code)
            .ToListAsync();
        beasContext.ResourcePlannings.RemoveRange(resourcePlannings);

        // Only maintenance objects whose BaseObjectType is "resource" are removed; other object
        // types with the same id are kept.
        var maintenanceObjects = await beasContext.MaintenanceObjects
            .Where(m => m.BaseObjectType == "resource" && m.BaseObjectId == code)
            .ToListAsync();
        beasContext.MaintenanceObjects.RemoveRange(maintenanceObjects);

        // The group is read and trimmed here so the aggregation can run after the delete is
        // committed. A null, empty or all-blank group yields no aggregation.
        var group = dbEntity.Group?.Trim();

        beasContext.Resources.Remove(dbEntity);
        await beasContext.SaveChangesAsync();

        // Re-agrega el grupo: el gemelo grupal debe perder la contribución de esta capacidad.
        if (!string.IsNullOrEmpty(group))
        {
            // The aggregation window starts at today's date and ends at the horizon end derived
            // from that date.
            var today = DateTime.Now.Date;
            await calendarService.AggregateGroupAsync(group, today, await calendarService.GetHorizonEndAsync(today));
        }
    }

    /// <summary>
    /// An unknown code returns silently, unlike DeleteAsync, which throws. The single-resource path
    /// asks RegenerateAsync to aggregate the group itself, and RecomputeAsync runs only after
    /// regeneration.
    /// </summary>
    public async Task RecalcCapacityAsync(string code, DateTime fromDate, string? currentUser)
    {
        var dbEntity = await beasContext.Resources
            .FirstOrDefaultAsync(x => x.Code == code);

        if (dbEntity == null)
        {
            return;
        }

        // The time of day is dropped, so a call at 14:30 starts the window at midnight of that
        // day.
        var from = fromDate.Date;
        var to = await calendarService.GetHorizonEndAsync(from);

        await calendarService.RegenerateAsync(code, from, to, currentUser, aggregateGroup: true);
        await calendarService.RecomputeAsync(code, currentUser);

        // El capacity vigente cambió: se versiona en el Resource para los cálculos de capacidad.
        dbEntity.ModifiedTimestamp = DateTime.Now;
        // The stamp and user are written only after both calendar calls complete; a null
        // currentUser is stored as null.
        dbEntity.ModifiedUser = currentUser;
        await beasContext.SaveChangesAsync();
    }

    public async Task RecalcCapacityBulkAsync(
        IReadOnlyList<string> codes, DateTime fromDate, string? currentUser)
    {
        // Input is trimmed, blanks dropped and duplicates removed case-sensitively, so [" R1", "R1
        // ", ""] becomes ["R1"].
        var requestedCodes = codes
            .Select(c => c.Trim())
            .Where(c => !string.IsNullOrEmpty(c))
            .Distinct()
            .ToList();

        // Con lista vacía = reconstrucción global (todas las capacidades planificables).
        var targets = await BuildRecalcTargetsQuery(requestedCodes)
            .ToListAsync();

        // One window, computed once, is shared by every target.
        var from = fromDate.Date;
        var to = await calendarService.GetHorizonEndAsync(from);

        foreach (var target in targets)
        {
            // The stored code is trimmed before it is passed to the calendar service.
            var code = target.Code.Trim();

            // The group is not aggregated here, unlike the single-resource path; groups follow below.
            await calendarService.RegenerateAsync(code, from, to, currentUser, aggregateGroup: false);

            await calendarService.RecomputeAsync(code, currentUser);

            // El Recompute de arriba carga el catálogo actualizado en el change tracker: límpialo
            // para no arrastrar estados stale entre capacidades.
            beasContext.ChangeTracker.Clear();
        }

        // El gemelo grupal es una capacidad más: agrégalo cuando su grupo está dentro del lote
        // (con lista vacía se procesan los grupos de todas las capacidades planificables).
        var groups = targets
            .Select(t => t.Group?.Trim())
            .Where(g => !string.IsNullOrEmpty(g))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Groups are deduplicated ignoring case, so "G1" and "g1" are aggregated once, using the
        // first spelling met. This runs only after every resource in the batch has been
        // regenerated.
        foreach (var group in groups)
        {
            await calendarService.AggregateGroupAsync(group!, from, to);
            // Clearing after each group keeps tracked entities from one aggregation out of the
            // next.
            beasContext.ChangeTracker.Clear();
        }
    }

    /// <summary>
    /// Tracking is off because only code and group are projected. An empty list selects resources
    /// whose CapacityPlanning is null or 1. A non-empty list matches codes directly and ignores
    /// CapacityPlanning, so a resource with CapacityPlanning 0 is skipped globally but included
    /// when requested by code.
    /// </summary>
    internal IQueryable<ResourceRecalcTarget> BuildRecalcTargetsQuery(
        IReadOnlyList<string> requestedCodes)
    {
        IQueryable<ResourceDB> query = beasContext.Resources.AsNoTracking();

        query = requestedCodes.Count == 0
            ? query.Where(r => (r.CapacityPlanning ?? 1) == 1)
            : query.Where(r => requestedCodes.Contains(r.Code));

        return query.Select(r => new ResourceRecalcTarget
        {
            Code = r.Code,
            Group = r.Group
        });
    }

    /// <summary>
    /// Main-resource and tool-resource operations are enriched with hours and quantities. Planned
    /// interruptions are only normalized.
    /// </summary>
    public async Task<List<ResourceDispatchDto>> GetDispatchesAsync(string code)
    {
        var mainResourceOperations = await BuildMainResourceDispatchQuery(code)
            .ToListAsync();

        var toolResourceOperations = await BuildToolResourceDispatchQuery(code)
            .ToListAsync();

        var plannedInterruptions = await BuildPlannedInterruptionDispatchQuery(code)
            .ToListAsync();

        // Only operation dispatches feed the reported-quantity lookup; interruptions do not.
        var receiptDocEntries = mainResourceOperations
            .Concat(toolResourceOperations)
            .Select(dispatch => dispatch.DocEntry)
            .Distinct()
            .ToList();

        var loads = await BuildDispatchLoadQuery(code)
            .ToListAsync();

        // The load query must return at most one row per key, or ToDictionary throws. Minutes
        // become hours, so 90 minutes gives 1.5.
        var loadHoursByOperation = loads
            .ToDictionary(
                l => (l.DocEntry, l.LineNumber, l.OperationSequence),
                l => l.Minutes / 60m);

        // With no document entries the quantity query is skipped and an empty map is used.
        var reportedQuantities = receiptDocEntries.Count == 0
            ? new Dictionary<(int, int, int), decimal>()
            : (await BuildReportedQuantityQuery(receiptDocEntries)
                .ToListAsync())
                .ToDictionary(
                    r => (r.DocEntry, r.LineNumber, r.OperationSequence),
                    r => r.Quantity);

        foreach (var dispatch in mainResourceOperations.Concat(toolResourceOperations))
        {
            // A null internal sequence is looked up as sequence 0, the same default used for the
            // keys of both maps.
            dispatch.TimeHours = loadHoursByOperation.TryGetValue(
                (dispatch.DocEntry, dispatch.LineNumber, dispatch.OperationSequenceInternal ?? 0),
                out var hours)
                ? hours
                : null;
            dispatch.ReportedQuantity = reportedQuantities.TryGetValue(
                (dispatch.DocEntry, dispatch.LineNumber, dispatch.OperationSequenceInternal ?? 0),
                out var reported)
                ? reported
                : null;
            // With Quantity 10 and 4 reported, OpenQuantity is 6. A null Quantity counts as 0,
            // giving -4. With nothing reported it stays null.
            dispatch.OpenQuantity = dispatch.ReportedQuantity.HasValue
                ? dispatch.Quantity.GetValueOrDefault() - dispatch.ReportedQuantity.Value
                : null;
            // Trimmed sequence text wins; otherwise the internal number is shown as text, or null
            // if both are missing.
            dispatch.OperationSequence = !string.IsNullOrWhiteSpace(dispatch.OperationSequence)
                ? dispatch.OperationSequence.Trim()
                : dispatch.OperationSequenceInternal?.ToString();
        }

        // The result keeps this order: main-resource operations, then tool operations, then
        // planned interruptions, each group normalized on its own.
        return NormalizeDispatches(mainResourceOperations)
            .Concat(NormalizeDispatches(toolResourceOperations))
            .Concat(NormalizeDispatches(plannedInterruptions))
            .ToList();
    }
}
