/*
 * Builds a resource's usage timeline grouped by calendar day. Future dispatch rows with positive
 * minutes are enriched from lookups keyed by (DocEntry, LineNumber, OperationSequence): order
 * numbers, delivery advice numbers, reported quantities, setup minutes, and the newest change-log
 * action code and user. Downtimes of the resource, service-partner downtimes copied onto mirrored
 * resources, and planned interruptions of the last seven days are added as "R" entries. All
 * entries are then grouped by the date of Start into day entries whose minutes are the sum of
 * their children.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.ChangeLog;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources;

public partial class ResourcesService : IResourcesRepository
{
/// <summary>
/// Returns one day-group entry per date, ordered ascending, each holding its entries ordered by
/// Start; the resource code is trimmed before every query that uses it.
/// </summary>
public async Task<List<ResourceUsageEntryDto>> GetUsageAsync(string code)
    {
        // Only a deferred query at this point; it is filtered and executed further down, for the
        // past-seven-day interruptions.
        var plannedInterruptions = BuildPlannedInterruptionDispatchQuery(code.Trim());

        // Only operations starting after this UTC instant are kept, so finished or running
        // operations are left out of the load.
        var dbNow = DateTime.UtcNow;
        var rows = BuildDispatchLoadQuery(code.Trim())
            .Where(x => x.Minutes > 0)
            .Where(x => x.StartDate > dbNow);

        // Sorting and materializing here fixes the order in which entries are built; the DocEntry
        // lists and resource set below are taken from this list.
        var sortedRows = await rows
            .OrderBy(x => x.StartDate)
            .ThenBy(x => x.Resource)
            .ThenBy(x => x.DocEntry)
            .ThenBy(x => x.LineNumber)
            .ToListAsync();

        // Groups every change-log row that has all three position keys, across the whole log, and
        // keeps the action code of the newest row: latest DateInsert, with the higher
        // InternalNumber breaking ties.
        var sapActionCodes = await beasContext.ChangeLog.AsNoTracking()
            .Where(cl => cl.DocumentId != null
                && cl.DocumentPositionId != null
                && cl.PositionId != null)
            .GroupBy(cl => new { DocumentId = cl.DocumentId!.Value, DocumentPositionId = cl.DocumentPositionId!.Value, PositionId = cl.PositionId!.Value })
            .Select(g => new
            {
                g.Key.DocumentId,
                g.Key.DocumentPositionId,
                g.Key.PositionId,
                ActionCode = g.OrderByDescending(cl => cl.DateInsert)
                    .ThenByDescending(cl => cl.InternalNumber)
                    .Select(cl => cl.ActionCode)
                    .FirstOrDefault()
            })
            .ToListAsync();

        // Group keys are unique, so ToDictionary cannot meet a duplicate; the action code is
        // passed through SanitizeFreeText before use.
        var sapActionCodesByKey = sapActionCodes.ToDictionary(
            x => (x.DocumentId, x.DocumentPositionId, x.PositionId),
            x => ChangeLogHelper.SanitizeFreeText(x.ActionCode));

        // Same grouping and ordering as the action codes, but keeps the user name of the newest
        // row.
        var sapStifters = await beasContext.ChangeLog.AsNoTracking()
            .Where(cl => cl.DocumentId != null
                && cl.DocumentPositionId != null
                && cl.PositionId != null)
            .GroupBy(cl => new { DocumentId = cl.DocumentId!.Value, DocumentPositionId = cl.DocumentPositionId!.Value, PositionId = cl.PositionId!.Value })
            .Select(g => new
            {
                g.Key.DocumentId,
                g.Key.DocumentPositionId,
                g.Key.PositionId,
                Stifter = g.OrderByDescending(cl => cl.DateInsert)
                    .ThenByDescending(cl => cl.InternalNumber)
                    .Select(cl => cl.Username)
                    .FirstOrDefault()
            })
            .ToListAsync();

        var sapStiftersByKey = sapStifters.ToDictionary(
            x => (x.DocumentId, x.DocumentPositionId, x.PositionId),
            x => ChangeLogHelper.SanitizeFreeText(x.Stifter));

        var subsidiariesByResource = await Subsidiary.GetSubsidiariesByResourceAsync(code.Trim());

        var allDocEntries = sortedRows
            .Where(x => x.DocEntry > 0)
            .Select(x => x.DocEntry)
            .Distinct()
            .ToList();
        // Both lookups are keyed by DocEntry and only cover positive entries; a row with no match
        // gets the default value in the loop.
        var orderNumbers = await LoadOrderNumbersAsync(allDocEntries);
        var deliveryAdviceNumbers = await LoadDeliveryAdviceNumbersAsync(allDocEntries);

        var docEntries = sortedRows.Where(x => x.DocEntry > 0)
            .Select(x => x.DocEntry)
            .Distinct()
            .ToList();

        // Reported quantities per operation; ToDictionary throws if this query yields two rows
        // with the same (DocEntry, LineNumber, OperationSequence).
        var positionRows = await BuildReportedQuantityQuery(docEntries.ConvertAll(d => (int)d))
            .ToListAsync();

        var reportedQuantitiesByPosition = positionRows.ToDictionary(
            x => (x.DocEntry, x.LineNumber, x.OperationSequence),
            x => x.Quantity);

        // Keeps, per operation, the calculation row with the largest setup time, with null read as
        // 0. For example, rows with 10, null and 25 give 25. Only rows with positive line numbers
        // and operation sequences count.
        var setupMinutesByPosition = (await beasContext.CalculationPositions.AsNoTracking()
                .Where(p => docEntries.Contains(p.DocEntry))
                .Where(p => p.LineNumber > 0)
                .Where(p => p.OperationSequence > 0)
                .Select(p => new { p.DocEntry, p.LineNumber, p.OperationSequence, SetupMinutes = p.SetupMinutes })
                .ToListAsync())
            .GroupBy(x => (x.DocEntry, x.LineNumber, x.OperationSequence))
            .Select(g => g.Aggregate(
                (best, r) => (r.SetupMinutes ?? 0) > (best.SetupMinutes ?? 0) ? r : best))
            .ToDictionary(x => (x.DocEntry, x.LineNumber, x.OperationSequence), x => x.SetupMinutes ?? 0);

        var entries = new List<ResourceUsageEntryDto>();

        foreach (var dto in sortedRows)
        {
            var uniqueKey = (dto.DocEntry, dto.LineNumber, dto.OperationSequence);
            var reportedQuantity = 0m;
            // TryGetValue leaves 0 when the operation has no reported quantity.
            reportedQuantitiesByPosition.TryGetValue(uniqueKey, out reportedQuantity);

            var productionQuantity = reportedQuantity;

            orderNumbers.TryGetValue(dto.DocEntry, out var ordernr);
            // A delivery advice number makes the entry demand type "A"; without one it is "P".
            deliveryAdviceNumbers.TryGetValue(dto.DocEntry, out var pos);

            setupMinutesByPosition.TryGetValue(uniqueKey, out var setupMinutes);

            // Rows were filtered to Minutes > 0, so clockBased is true for every entry built here,
            // and reportedTime stays 0.
            var timeMinutes = dto.Minutes;
            var reportedTime = 0;
            var clockBased = timeMinutes != 0;

            // Quantities are floored before the int cast; for example, 12.7 reported gives 12. A
            // missing change-log action becomes an empty string, while a missing user stays null.
            var entry = new ResourceUsageEntryDto
            {
                ArbplatzNummer = dto.Resource,
                ArbplatzName = dto.Description,
                ArbplatzWorker = string.IsNullOrWhiteSpace(dto.Employee) ? null : dto.Employee.Trim(),
                OrderNumber = ordernr,
                AuftragProduct = dto.SalesOrder,
                SalesOrderProduct = dto.SalesOrder,
                PurchaseOrder = dto.SalesOrder,
                AufnrPrevious = null,
                AufnrPreviousDocEntry = null,
                AufnrPreviousLine = null,
                AufnrPreviousLfdNo = null,
                ProductionQuantity = (int)Math.Floor(productionQuantity),
                TimeMinutes = timeMinutes,
                BedarfArt = pos.HasValue ? "A" : "P",
                PositionNumber = pos?.ToString(),
                OperationNumber = dto.OperationSequenceInternal,
                OperationText = null,
                Material = null,
                MaterialCode = null,
                MaterialText = null,
                ClassName = null,
                TemplateName = null,
                RestTemplateName = null,
                Class = null,
                InterruptionReason = null,
                InterruptionDescription = null,
                ResourceName = null,
                StartedLate = false,
                ClockBased = clockBased,
                SubsidiaryCodes = subsidiariesByResource.TryGetValue(dto.Resource, out var subs) ? subs : null,
                ReportedQuantity = (int)Math.Floor(reportedQuantity),
                ReportedTime = reportedTime,
                DocEntry = dto.DocEntry,
                LineNumber = dto.LineNumber,
                OperationSequence = dto.OperationSequence,
                Start = dto.StartDate,
                Finish = dto.EndDate,
                ChangeLogActionCode = sapActionCodesByKey.GetValueOrDefault(uniqueKey) ?? string.Empty,
                Stifter = sapStiftersByKey.GetValueOrDefault(uniqueKey),
                SetupMinutes = setupMinutes
            };

            entries.Add(entry);
        }

        // Downtimes are kept only for resources that appear in the dispatch rows, so no future
        // dispatch means no downtime entries.
        var sortedResources = new HashSet<string>(
            sortedRows.Select(x => x.Resource));
        var arbplatzDowntimes = await beasContext.ResourceDowntimes.AsNoTracking()
            .Where(d => d.ResourceCode == code.Trim())
            .ToListAsync();

        // Downtimes lacking either date are skipped. TimeMinutes truncates the span; for example,
        // 08:00 to 09:30:40 gives 90.
        var downtimeEntries = arbplatzDowntimes
            .Where(d => sortedResources.Contains(d.ResourceCode))
            .Where(d => d.DateFrom != null && d.DateTo != null)
            .Select(d => new ResourceUsageEntryDto
            {
                ArbplatzNummer = d.ResourceCode,
                ArbplatzName = d.ReasonInfo ?? string.Empty,
                ArbplatzWorker = null,
                OrderNumber = null,
                AuftragProduct = null,
                SalesOrderProduct = null,
                PurchaseOrder = null,
                AufnrPrevious = null,
                AufnrPreviousDocEntry = null,
                AufnrPreviousLine = null,
                AufnrPreviousLfdNo = null,
                ProductionQuantity = 0,
                TimeMinutes = (int)((d.DateTo!.Value - d.DateFrom!.Value).TotalMinutes),
                BedarfArt = "R",
                PositionNumber = null,
                OperationNumber = d.InternalNumber,
                OperationText = null,
                Material = null,
                MaterialCode = null,
                MaterialText = null,
                ClassName = null,
                TemplateName = null,
                RestTemplateName = null,
                Class = null,
                InterruptionReason = ChangeLogHelper.SanitizeFreeText(d.ReasonId),
                InterruptionDescription = d.ReasonInfo,
                InterruptionSubject = d.Subject,
                ResourceName = null,
                StartedLate = false,
                ClockBased = false,
                SubsidiaryCodes = subsidiariesByResource.TryGetValue(d.ResourceCode, out var downtimeSubs) ? downtimeSubs : null,
                ReportedQuantity = 0,
                ReportedTime = 0,
                DocEntry = 0,
                LineNumber = 0,
                OperationSequence = 0,
                Start = d.DateTo!.Value,
                Finish = d.DateFrom!.Value
            }).ToList();

        // The window is the seven days up to now: a StartDate exactly seven days back is excluded,
        // and one exactly now is included.
        var past7BasisUtc = DateTime.UtcNow;
        var past7CutoffUtc = past7BasisUtc.AddDays(-7);
        var pastInterruptionsRaw = await plannedInterruptions
            .Where(x => x.StartDate <= past7BasisUtc && x.StartDate > past7CutoffUtc)
            .OrderByDescending(x => x.StartDate)
            .ToListAsync();

        // Hours become whole minutes; for example, 1.25 h gives 75. A missing TotalEndDate puts
        // Start at DateTime.MinValue, which the day grouping drops.
        var pastInterruptionEntries = pastInterruptionsRaw.Select(x => new ResourceUsageEntryDto
        {
            ArbplatzNummer = string.Empty,
            ArbplatzName = string.Empty,
            ArbplatzWorker = null,
            OrderNumber = null,
            AuftragProduct = null,
            SalesOrderProduct = null,
            PurchaseOrder = null,
            AufnrPrevious = null,
            AufnrPreviousDocEntry = null,
            AufnrPreviousLine = null,
            AufnrPreviousLfdNo = null,
            ProductionQuantity = 0,
            TimeMinutes = (int)(x.TimeHours * 60m),
            BedarfArt = "R",
            PositionNumber = null,
            OperationNumber = x.OperationSequenceInternal,
            OperationText = null,
            Material = null,
            MaterialCode = null,
            MaterialText = null,
            ClassName = null,
            TemplateName = null,
            RestTemplateName = null,
            Class = null,
            InterruptionReason = ChangeLogHelper.SanitizeFreeText(x.SalesOrder),
            InterruptionDescription = x.Description,
            InterruptionSubject = x.Subject,
            ResourceName = null,
            StartedLate = false,
            ClockBased = false,
            SubsidiaryCodes = subsidiariesByResource.TryGetValue(x.Resource, out var pastSubList) ? pastSubList : null,
            ReportedQuantity = 0,
            ReportedTime = 0,
            DocEntry = x.DocEntry,
            LineNumber = x.LineNumber,
            OperationSequence = 0,
            Start = x.TotalEndDate ?? DateTime.MinValue,
            Finish = x.TotalStartDate ?? DateTime.MinValue,
            ChangeLogActionCode = null,
            Stifter = null,
            IsPastInterruption = true
        }).ToList();

        // Built only when there is at least one dispatch entry. The downtimes read above belong to
        // the requested resource, so matches occur only when its code equals the service-partner
        // code, ignoring case.
        var servicePartnerEntries = new List<ResourceUsageEntryDto>();
        if (entries.Count > 0)
        {
            var servicePartnerCode = await ResourceSortOrderService.GetServicePartnerResourceCodeAsync();
            var mirroredResources = LocalUsageModel.GetMirroredResources();
            foreach (var dt in arbplatzDowntimes)
            {
                if (!string.Equals(dt.ResourceCode, servicePartnerCode, StringComparison.OrdinalIgnoreCase)
                    || dt.DateFrom == null || dt.DateTo == null)
                    continue;

                var durationMin = (int)(dt.DateTo.Value - dt.DateFrom.Value).TotalMinutes;

                // Each qualifying downtime is repeated once per mirrored resource, each copy with
                // that resource's subsidiaries; for example, two downtimes and three mirrored
                // resources give six entries.
                foreach (var resource in mirroredResources)
                {
                    servicePartnerEntries.Add(new ResourceUsageEntryDto
                    {
                        ArbplatzNummer = resource,
                        ArbplatzName = dt.ReasonInfo ?? string.Empty,
                        ArbplatzWorker = null,
                        OrderNumber = null,
                        AuftragProduct = null,
                        SalesOrderProduct = null,
                        PurchaseOrder = null,
                        AufnrPrevious = null,
                        AufnrPreviousDocEntry = null,
                        AufnrPreviousLine = null,
                        AufnrPreviousLfdNo = null,
                        ProductionQuantity = 0,
                        TimeMinutes = durationMin,
                        BedarfArt = "R",
                        PositionNumber = null,
                        OperationNumber = dt.InternalNumber,
                        OperationText = null,
                        Material = null,
                        MaterialCode = null,
                        MaterialText = null,
                        ClassName = null,
                        TemplateName = null,
                        RestTemplateName = null,
                        Class = null,
                        InterruptionReason = ChangeLogHelper.SanitizeFreeText(dt.ReasonId),
                        InterruptionDescription = dt.ReasonInfo,
                        InterruptionSubject = dt.Subject,
                        ResourceName = null,
                        StartedLate = false,
                        ClockBased = false,
                        SubsidiaryCodes = subsidiariesByResource.TryGetValue(resource, out var spSubs) ? spSubs : null,
                        ReportedQuantity = 0,
                        ReportedTime = 0,
                        DocEntry = 0,
                        LineNumber = 0,
                        OperationSequence = 0,
                        Start = dt.DateTo.Value,
                        Finish = dt.DateFrom.Value
                    });
                }
            }
        }

        // The descending order here only sets the input order of the grouping; days and child
        // entries are both re-sorted below.
        var allEntries = entries.Concat(downtimeEntries).Concat(servicePartnerEntries).Concat(pastInterruptionEntries).OrderByDescending(e => e.Start).ToList();

        // Entries at DateTime.MinValue or MaxValue are left out. DoneMinutes and TimeMinutes of a
        // day both take the sum of its children; for example, 60 and 45 minutes on one date give
        // 105.
        var usagesByDay = allEntries
            .Where(x => x.Start > DateTime.MinValue && x.Start < DateTime.MaxValue)
            .GroupBy(x => x.Start.Date)
            .Select(g => new ResourceUsageEntryDto
            {
                Start = g.Key,
                DoneMinutes = g.Sum(x => x.TimeMinutes),
                IsDayGroup = true,
                ChildEntries = g.OrderBy(e => e.Start).ToList(),
                TimeMinutes = g.Sum(x => x.TimeMinutes)
            })
            .OrderBy(d => d.Start)
            .ToList();

        return usagesByDay;
    }
}
