/*
 * Reads resource views from the BEAS data context: usage of a resource's open dispatches with
 * their reported good quantities, its change-log entries, a live status code per resource, the
 * cost-rate unit switch, and a day-by-day scheduling board. Every query runs without change
 * tracking. Usage goes from the resource's dispatch links to the open process dispatches, then
 * matches summed production quantities in memory. Scheduling reads the period length and two
 * settings, loads a flat row query, and folds the rows into a resource, day, work order and
 * operation nesting, adding each resource's status from the status query.
 */
using System.Globalization;
using BeasBusiness.Data;
using BeasBusiness.Models.Capacity;
using BeasBusiness.Models.ChangeLog;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Models.ResourceUsage;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt.Interruption;
using BeasBusiness.Others.Enums;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Integrations.SAP;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources
{
    public partial class ResourcesService : IResourcesRepository
    {
        // -------------------------------------------------------------------
        // Resource usage
        //
        // Reported good quantities (MengeGutRm) summed per dispatch line and
        // operation.
        // -------------------------------------------------------------------
        internal IQueryable<ResourceDispatchReported> BuildReportedQuantityQuery(List<int> docEntries)
        {
            // Only builds the query; the caller runs it. The group key (document, line, operation)
            // is the same triple GetUsageAsync matches on. A null MengeGutRm counts as zero, and
            // an empty docEntries list yields no rows.
            return beasContext.ProductionTimes
                .AsNoTracking()
                .Where(t => docEntries.Contains(t.BelnrId))
                .GroupBy(t => new { t.BelnrId, t.BelposId, t.PosId })
                .Select(g => new ResourceDispatchReported
                {
                    DocEntry = g.Key.BelnrId,
                    LineNumber = g.Key.BelposId,
                    OperationSequence = g.Key.PosId,
                    Quantity = g.Sum(t => (decimal?)t.MengeGutRm ?? 0m)
                });
        }

        public async Task<List<ResourceUsageEntryDto>> GetUsageAsync(string code)
        {
            // Exact match on the resource code. One production dispatch can be linked several
            // times, so the ids are de-duplicated before use.
            List<ResourceDispatch.ResourceDispatchDB> linkedDispatches = await beasContext.ResourceDispatches
                .AsNoTracking()
                .Where(d => d.ResourceCode == code)
                .ToListAsync();

            List<int> docEntries = linkedDispatches.Select(d => d.ProductionDispatchId).Distinct().ToList();

            // Drops dispatches whose Closed or Finished value equals "yes". Sorting by DocDate
            // fixes the order of the returned usage lines.
            List<Process_Dispatch.ProcessDispatchDB> dispatches = await beasContext.ProcessDispatches
                .AsNoTracking()
                .Where(d => docEntries.Contains(d.DocEntry) && d.Closed != "yes" && d.Finished != "yes")
                .OrderBy(d => d.DocDate)
                .ToListAsync();

            List<int> activeEntries = dispatches.Select(d => d.DocEntry).Distinct().ToList();

            // Sums only the still-open dispatches, so closed documents cost nothing here.
            List<ResourceDispatchReported> reportedQuantities = await BuildReportedQuantityQuery(activeEntries).ToListAsync();

            // Joins in memory by scanning the quantity list once per dispatch. For example,
            // DocEntry 10, LineNum 1, SequenceNo 20 takes the sum of group (10, 1, 20), and a
            // dispatch with no reports gets 0. The dates keep only their day part, and a null date
            // stays null.
            List<ResourceUsageEntryDto> result = dispatches.Select(d => new ResourceUsageEntryDto
            {
                DispatchNumber = d.BelegNr,
                ItemCode = d.ItemCode,
                Quantity = reportedQuantities.FirstOrDefault(q => q.DocEntry == d.DocEntry && q.LineNumber == d.LineNum && q.OperationSequence == d.SequenceNo)?.Quantity ?? 0,
                CreationDate = d.DocDate.HasValue ? DateOnly.FromDateTime(d.DocDate.Value) : null,
                ReleaseDate = d.OriginalConfirmedDate.HasValue ? DateOnly.FromDateTime(d.OriginalConfirmedDate.Value) : null,
                ConfirmedDate = d.ActualConfirmedDate.HasValue ? DateOnly.FromDateTime(d.ActualConfirmedDate.Value) : null
            }).ToList();

            return result;
        }

        public async Task<List<ChangeLogEntryDto>> GetChangeLogAsync(string code)
        {
            // Matches entity name and key value exactly against the code, newest change first.
            List<AuditLogDB> entries = await beasContext.AuditLogs
                .AsNoTracking()
                .Where(l => l.EntityName == EntityNames.Resources && l.KeyValues == code)
                .OrderByDescending(l => l.ChangedAt)
                .ToListAsync();

            return entries.Select(l => new ChangeLogEntryDto
            {
                Id = l.Id,
                ChangedOn = l.ChangedAt,
                ChangedBy = l.ChangedBy,
                Role = l.Role,
                ActionType = l.Operation
            }).ToList();
        }

        // -------------------------------------------------------------------
        // Resource status
        //
        // The operational overview's Status column: I (interrupted) takes
        // precedence over P (producing), anything else is W (waiting).
        // -------------------------------------------------------------------
        public async Task<List<ResourceStatusDto>> GetStatusesAsync()
        {
            // Runs the composable status query; the result has one entry per non-group resource.
            return await BuildStatusesQuery().ToListAsync();
        }

        // -------------------------------------------------------------------
        // Resource cost setup
        //
        // Reads the rate-unit switch - the system setup row where USER = ''
        // and VARIABLE_ID = 'arbplatz_kstje' - and exposes it as a boolean:
        // true when the rate is per hour, false when it is per minute.
        // -------------------------------------------------------------------
        public async Task<ResourceCostSetupDto> GetCostSetupAsync()
        {
            // Both columns are trimmed inside the query so that padded values still match. When no
            // row exists, rawValue is null and the switch falls back to per minute.
            string? rawValue = await beasContext.BeasSysSetup
                .AsNoTracking()
                .Where(x => x.User.Trim() == "" && x.VariableId.Trim() == "arbplatz_kstje")
                .Select(x => x.Value)
                .FirstOrDefaultAsync();

            // Only an exact 60 counts. "60 " trims to 60 and gives true, while "1", "abc", blank
            // or missing give false.
            bool costRatePerHour;
            // Per hour when the setup value parses to 60.
            costRatePerHour = !string.IsNullOrWhiteSpace(rawValue)
                && int.TryParse(rawValue.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed)
                && parsed == 60;

            return new ResourceCostSetupDto
            {
                CostRatePerHour = costRatePerHour
            };
        }

        // Exposed as IQueryable<T> rather than materializing inside the method so
        // that further filtering and sorting can compose on top of it.
        // A resource is interrupted while one of its own downtimes is active right
        // now (status 0, and the current moment falls inside its window), and
        // producing while it has a time receipt.  Group resources are excluded.
        // Interrupted takes precedence over producing.
        internal IQueryable<ResourceStatusDto> BuildStatusesQuery()
        {
            // The moment is taken once and passed as a query parameter, so every resource is
            // compared against the same instant of the server's local clock.
            var now = DateTime.Now;

            // A null IsGroupResource is treated as "N" and kept; rows holding "J" or "Y" are
            // dropped. A missing DateFrom or DateTo is replaced by the sentinel bounds, so
            // open-ended downtimes still count. For example, DateFrom null, DateTo tomorrow and
            // status 0 make the resource interrupted. Any time receipt row counts, whatever its
            // time, and codes are trimmed, so callers must trim before they look a code up.
            return beasContext.Resources
                .AsNoTracking()
                .Where(r => (r.IsGroupResource ?? "N") != "J" && (r.IsGroupResource ?? "N") != "Y")
                .Select(r => new
                {
                    r.Code,
                    HasActiveDowntime = beasContext.ResourceDowntimes
                        .Any(d => d.ResourceCode == r.Code
                            && d.StatusId == 0
                            && (d.DateFrom ?? InterruptionSentinel.UnboundedStart) <= now
                            && (d.DateTo ?? InterruptionSentinel.IndefiniteEnd) >= now),
                    HasTimeStamp = beasContext.WorkOrderTimeReceipts
                        .Any(t => t.ResourceId == r.Code)
                })
                .Select(x => new ResourceStatusDto
                {
                    Code = x.Code.Trim(),
                    Status = x.HasActiveDowntime ? "I" : (x.HasTimeStamp ? "P" : "W")
                });
        }

        // -------------------------------------------------------------------
        // Resource scheduling
        //
        // One row per resource with its work orders grouped by calendar day.
        // -------------------------------------------------------------------
        public async Task<List<ResourceSchedulingDto>> GetSchedulingAsync()
        {
            // One clock reading feeds both the period start and the issue window, so they cannot
            // straddle midnight differently.
            DateTime now = DateTime.Now;
            DateOnly periodStart = DateOnly.FromDateTime(now);
            int periodDays = await GetSchedulingPeriodDaysAsync();
            // The end is inclusive. With 8 period days starting today, periodEnd is today plus 7.
            DateOnly periodEnd = periodStart.AddDays(periodDays - 1);

            // The issue window starts periodDays before today and runs to periodEnd. With 8 days
            // it spans today minus 8 to today plus 7.
            List<IssueNotification> issues = await GetIssueNotificationsAsync((DateOnly.FromDateTime(now.Date.AddDays(-periodDays))), periodEnd);
            // Both settings are only passed through to the row query.
            bool typemitGebucht = await GetTypemitGebuchtSettingAsync();
            bool kapwaechter = await GetKapwaechterSettingAsync();

            // The rows are flat joins, so the same resource, work order, operation, issue or text
            // can repeat across many rows. The grouping below removes these repeats by id.
            List<ResourceSchedulingRowDto> rows = await BuildSchedulingQuery(issues, periodStart, periodDays, typemitGebucht, kapwaechter)
                .ToListAsync();

            // The status per resource is the value GetStatusesAsync() returns,
            // carried onto every one of that resource's rows.
            Dictionary<string, string?> statusByResource = (await GetStatusesAsync())
                .ToDictionary(s => s.Code, s => s.Status, StringComparer.Ordinal);

            // Resource-level fields come from the first row of each resource group. The status
            // lookup trims the code; a resource missing from the status list, such as a group
            // resource, gets a null Status.
            return rows
                .GroupBy(r => r.ResourceId)
                .Select(g =>
                {
                    // Rows without a work order still keep the resource on the board but add
                    // nothing to Days. Day is dereferenced with the null-forgiving operator, so
                    // every row that has a work order must carry a Day.
                    ResourceSchedulingRowDto first = g.First();

                    return new ResourceSchedulingDto
                    {
                        ResourceId = first.ResourceId,
                        ResourceCode = first.ResourceCode,
                        ResourceOpenform = first.ResourceOpenform,
                        ResourceIsGroup = first.ResourceIsGroup,
                        ResourceIsSemiFinishMachine = first.ResourceIsSemiFinishMachine,
                        ResourcePlanningDepartment = first.ResourcePlanningDepartment,
                        Status = statusByResource.GetValueOrDefault(first.ResourceCode?.Trim() ?? ""),
                        ResourceStatus = first.ResourceStatus,
                        ResourceDowntime = first.ResourceDowntime,
                        Planned = BuildSchedulingPlanned(first),
                        Days = g
                            .Where(r => r.WorkOrderId != null)
                            .GroupBy(r => r.Day!.Value)
                            .OrderBy(d => d.Key)
                            .Select(d => new ResourceSchedulingDayDto
                            {
                                Day = d.Key,
                                Weekday = d.Key.DayOfWeek.ToString(),
                                Status = d.First().DayStatus,
                                WorkOrders = d
                                    .GroupBy(r => r.WorkOrderId!.Value)
                                    .OrderBy(w => w.Key)
                                    .Select(w =>
                                    {
                                        // Work-order fields come from its first row on that day.
                                        // Percentage is filled only for finished orders, and State
                                        // falls back to Status when it is null. Slots are derived
                                        // from the planned window and the actual start.
                                        ResourceSchedulingRowDto wfirst = w.First();

                                        return new ResourceSchedulingWorkOrderDto
                                        {
                                            Id = wfirst.WorkOrderId!.Value,
                                            Number = wfirst.WorkOrderNumber,
                                            SalesOrder = wfirst.SalesOrder,
                                            SalesPositionArea = wfirst.SalesPositionArea,
                                            PlannedStart = wfirst.WorkOrderStart,
                                            PlannedEnd = wfirst.WorkOrderEnd,
                                            ActualStart = wfirst.WorkOrderActualStart,
                                            ActualEnd = wfirst.WorkOrderActualEnd,
                                            Percentage = wfirst.WorkOrderStatus == WorkOrderStatus.Finished ? SchedulingResidualPercent * 100 : null,
                                            State = wfirst.WorkOrderState ?? wfirst.WorkOrderStatus,
                                            Status = wfirst.WorkOrderStatus,
                                            WorkOrderHold = wfirst.WorkOrderHold,
                                            DevStatus = wfirst.DevStatus,
                                            PStatus = wfirst.PStatus,
                                            Slots = SchedulingSlots(wfirst.WorkOrderStart, wfirst.WorkOrderEnd, wfirst.WorkOrderActualStart),
                                            Operations = w
                                                .Where(r => r.OperationId != null)
                                                .GroupBy(r => r.OperationId!.Value)
                                                .OrderBy(o => o.Key)
                                                .Select(o =>
                                                {
                                                    // Missing quantities count as zero. OpQty is planned
                                                    // minus done minus scrap: 100 planned, 60 done and 5
                                                    // scrap give 35. It goes negative when done plus
                                                    // scrap exceed planned.
                                                    ResourceSchedulingRowDto ofirst = o.First();

                                                    return new ResourceSchedulingOperationDto
                                                    {
                                                        Id = ofirst.OperationId!.Value,
                                                        Number = ofirst.OperationNumber,
                                                        Text = ofirst.OperationText,
                                                        NumberOfResources = ofirst.OperationNumberOfResources,
                                                        PlannerClosed = ofirst.OperationPlannerClosed,
                                                        Status = ofirst.OperationStatus,
                                                        TimeSchedStart = ofirst.OperationTimeSchedStart,
                                                        TimeSchedEnd = ofirst.OperationTimeSchedEnd,
                                                        TimeActualStart = ofirst.OperationTimeActualStart,
                                                        TimeActualEnd = ofirst.OperationTimeActualEnd,
                                                        QuantityPlanned = ofirst.OperationQuantityPlanned ?? 0,
                                                        QuantityScrap = ofirst.OperationQuantityScrap ?? 0,
                                                        QuantityDone = ofirst.OperationQuantityDone ?? 0,
                                                        OpQty = (ofirst.OperationQuantityPlanned ?? 0) - (ofirst.OperationQuantityDone ?? 0) - (ofirst.OperationQuantityScrap ?? 0),
                                                        PresenceDay = o
                                                            .Where(r => r.PresenceDay != null)
                                                            .Select(r => r.PresenceDay!.Value)
                                                            .Distinct()
                                                            .OrderBy(day => day)
                                                            .ToList(),
                                                        Issues = o
                                                            .Where(r => r.IssueId != null)
                                                            .GroupBy(r => r.IssueId!.Value)
                                                            .OrderByDescending(i => i.First().IssueEntryDate)
                                                            .Select(i =>
                                                            {
                                                                // Issues are ordered by their first row's entry
                                                                // date, newest first. The row with the latest
                                                                // QueueDate represents the issue, and since nulls
                                                                // sort last in descending order, Queued is null only
                                                                // when none of the issue's rows has a QueueDate.
                                                                // Every queued entry is marked Free, oldest date
                                                                // first, and InProgress is true only for that exact
                                                                // state string.
                                                                ResourceSchedulingRowDto ifirst = i.OrderByDescending(r => r.QueueDate).First();

                                                                return new ResourceSchedulingIssueDto
                                                                {
                                                                    Id = ifirst.IssueId!.Value,
                                                                    Number = ifirst.IssueNumber,
                                                                    Operator = ifirst.IssueOperator,
                                                                    EntryDate = ifirst.IssueEntryDate,
                                                                    InProgress = ifirst.IssueState == "im Prozess",
                                                                    State = ifirst.IssueState,
                                                                    Queued = ifirst.QueueDate != null
                                                                        ? i
                                                                            .Where(r => r.QueueDate != null)
                                                                            .OrderBy(r => r.QueueDate)
                                                                            .Select(r => new ResourceSchedulingIssueDto.Queued
                                                                            {
                                                                                Date = r.QueueDate!.Value,
                                                                                Free = true
                                                                            })
                                                                            .ToList()
                                                                        : null
                                                                };
                                                            })
                                                            .ToList(),
                                                        Texts = o
                                                            .Where(r => r.TextId != null)
                                                            .GroupBy(r => r.TextId!.Value)
                                                            .OrderByDescending(t => t.First().TextDate)
                                                            .Select(t =>
                                                            {
                                                                // Operation texts are de-duplicated by id, and each
                                                                // text's first row supplies its fields; the texts
                                                                // come newest first.
                                                                ResourceSchedulingRowDto tfirst = t.First();

                                                                return new ResourceSchedulingTextDto
                                                                {
                                                                    Id = tfirst.TextId!.Value,
                                                                    Visibility = tfirst.TextVisibility,
                                                                    Text = tfirst.TextMessage,
                                                                    Author = tfirst.TextAuthor,
                                                                    Date = tfirst.TextDate
                                                                };
                                                            })
                                                            .ToList()
                                                    };
                                                })
                                                .ToList()
                                        };
                                    })
                                    .ToList()
                            })
                            .ToList(),
                        Texts = g
                            .Where(r => r.TextId != null && r.OperationId == null)
                            .GroupBy(r => r.TextId!.Value)
                            .OrderByDescending(t => t.First().TextDate)
                            .Select(t =>
                            {
                                // Texts tied to an operation are excluded here, so a text appears
                                // either on its operation or on the resource, never on both.
                                ResourceSchedulingRowDto tfirst = t.First();

                                return new ResourceSchedulingTextDto
                                {
                                    Id = tfirst.TextId!.Value,
                                    Visibility = tfirst.TextVisibility,
                                    Text = tfirst.TextMessage,
                                    Author = tfirst.TextAuthor,
                                    Date = tfirst.TextDate
                                };
                            })
                            .ToList()
                    };
                })
                .ToList();
        }

        // The scheduling period in days, read from the system setup
        // (USER = '', VARIABLE_ID = 'fert_kapanztag').  A positive value is
        // extended by one day; otherwise eight days apply.
        public async Task<int> GetSchedulingPeriodDaysAsync()
        {
            // Unlike the cost setup lookup, the columns are compared without trimming, so padded
            // USER or VARIABLE_ID values will not match.
            string? raw = await beasContext.BeasSysSetup
                .AsNoTracking()
                .Where(x => x.User == "" && x.VariableId == "fert_kapanztag")
                .Select(x => x.Value)
                .FirstOrDefaultAsync();

            // "7" gives 8 days. Values of "0", "-3", blank, non-numeric or missing fall through to
            // the default.
            if (int.TryParse(raw?.Trim(), out int rawValue) && rawValue > 0)
            {
                return rawValue + 1;
            }

            return 8;
        }
    }
}
