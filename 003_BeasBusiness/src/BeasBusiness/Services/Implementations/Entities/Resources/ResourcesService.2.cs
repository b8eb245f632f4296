using System.Globalization;
using BeasBusiness.Models.ChangeLog;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Others.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Models.Resource;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources;


public partial class ResourcesService : IResourcesRepository
{
    internal IQueryable<ResourceStatusDto> BuildStatusesQuery()
        {
            // Captured once so every resource is compared against the same local-time instant.
            var now = DateTime.Now;

            return beasContext.Resources
                .AsNoTracking()
                .Where(r => (r.IsGroupResource ?? "N") != "J" && (r.IsGroupResource ?? "N") != "Y")
                .Select(r => new
                {
                    r.Code,
                    HasActiveDowntime = beasContext.ResourceDowntimes.Any(d =>
                           d.ResourceCode == r.Code
                        && (d.StatusId ?? 0) <= 0
                        && (d.DateFrom ?? InterruptionSentinel.UnboundedStart) <= now
                        && (d.DateTo   ?? InterruptionSentinel.IndefiniteEnd)  >= now),
                    HasTimeStamp = beasContext.WorkOrderTimeReceipts.Any(t => t.ResourceId == r.Code)
                })
                .Select(x => new ResourceStatusDto
                {
                    Code   = x.Code.Trim(),
                    Status = x.HasActiveDowntime ? "I" : x.HasTimeStamp ? "P" : "W"
                });
        }

        public async Task<int> GetSchedulingPeriodDaysAsync()
        {
            string variableValue = await beasContext.BeasSysSetup
                .AsNoTracking()
                .Where(x => x.User == "" && x.VariableId == "fert_kapanztag")
                .Select(x => x.Value)
                .FirstOrDefaultAsync();
            int days = 0;
            // A positive setting gains one day, so "7" gives 8. A missing, unparsable, zero or
            // negative value also gives 8.
            return !int.TryParse(variableValue?.Trim(), out days) || days <= 0 ? 8 : days + 1;
        }

        public async Task<int> UpdateCostElementsAsync(string code, string mode, string currentUser)
        {
            // Parsed before any query, so an unknown mode fails without touching the database.
            bool onlyEmpty = ParseUpdateCostElementsMode(mode);

            string trimmedCode = code.Trim();

            var resource = await beasContext.Resources
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Code == trimmedCode);

            if (resource is null)
            {
                throw new ArgumentException($"Resource '{trimmedCode}' does not exist.");
            }

            // Tracked, unlike the resource, so the assignments below are saved by
            // SaveChangesAsync.
            var operations = await beasContext.ItemRoutings
                .Where(x => x.ResourceCode == trimmedCode)
                .ToListAsync();

            // One timestamp is shared by every operation changed in this call.
            DateTime now = DateTime.Now;
            int updated = 0;

            foreach (var operation in operations)
            {
                bool changed = false;
                changed |= ApplyCostElement(resource.ProcessingTimeTypeId, operation.SetupTimeTypeId, onlyEmpty, value => operation.SetupTimeTypeId = value);
                changed |= ApplyCostElement(resource.SetupTimeTypeId, operation.TimeTypeId, onlyEmpty, value => operation.TimeTypeId = value);
                changed |= ApplyCostElement(resource.PersonalTimeTypeId, operation.PersonnelTimeTypeId, onlyEmpty, value => operation.PersonnelTimeTypeId = value);
                changed |= ApplyCostElement(resource.PostProcessingTimeTypeId, operation.PostProcessTimeTypeId, onlyEmpty, value => operation.PostProcessTimeTypeId = value);
                changed |= ApplyCostElement(resource.AuxiliaryTimeTypeId, operation.AuxiliaryTimeTypeId, onlyEmpty, value => operation.AuxiliaryTimeTypeId = value);

                if (changed)
                {
                    operation.ModifiedTimestamp = now;
                    operation.ModifiedUser = currentUser;
                    updated++;
                }
            }

            await beasContext.SaveChangesAsync();

            // Counts operations with at least one changed field, not individual fields.
            return updated;
        }

        private static bool ApplyCostElement(string? resourceValue, string? operationValue, bool onlyEmpty, Action<string> setOperationValue)
        {
            if (onlyEmpty)
            {
                // In EmptyOnly mode, an operation value is filled only when it is blank and the
                // resource has a value.
                if (string.IsNullOrWhiteSpace(resourceValue) || !string.IsNullOrWhiteSpace(operationValue))
                {
                    return false;
                }
            }

            string? targetValue = resourceValue;
            string? currentValue = operationValue;

            // Values are compared trimmed, with null as empty, so "A " against "A" writes nothing.
            if ((currentValue ?? "").Trim() == (targetValue ?? "").Trim())
            {
                return false;
            }

            setOperationValue(targetValue!);
            return true;
        }

        private static bool ParseUpdateCostElementsMode(string mode)
        {
            // Mode matching ignores case, so "emptyonly" selects EmptyOnly.
            if (string.Equals(mode, nameof(UpdateCostElementsMode.All), StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (string.Equals(mode, nameof(UpdateCostElementsMode.EmptyOnly), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            throw new ArgumentException($"Unknown cost-elements update mode '{mode}'. Expected '{nameof(UpdateCostElementsMode.All)}' or '{nameof(UpdateCostElementsMode.EmptyOnly)}'.");
        }

    internal sealed class ResourceRecalcTarget
        {
            public string Code { get; set; } = string.Empty;
            public string? Group { get; set; }
        }

    internal sealed class ResourceDispatchLoad
        {
            public int DocEntry { get; set; }
            public int LineNumber { get; set; }
            public int OperationSequence { get; set; }
            public int Minutes { get; set; }
        }
    internal sealed class ResourceDispatchReported
        {
            public int DocEntry { get; set; }
            public int LineNumber { get; set; }
            public int OperationSequence { get; set; }
            public decimal Quantity { get; set; }
        }

    internal static IEnumerable<ResourceDispatchDto> OrderDispatchRows(IEnumerable<ResourceDispatchDto> rows)
        {
            return rows
                .OrderBy(d => d.TotalStartDate ?? d.StartDate)
                .ThenBy(d => d.DocEntry)
                .ThenBy(d => d.LineNumber)
                .ThenBy(d => d.OperationSequenceInternal);
        }

    internal static string NormalizeResourceCode(string code)
    {
      return code.Trim().ToUpperInvariant();
    }

        public async Task<List<ResourceSchedulingDto>> GetSchedulingAsync()
        {
            // Example: today is the 10th and periodDays is 8, so periodStart is the 10th and
            // periodEnd is the 17th, both included.
            DateTime now = DateTime.Now;
            DateOnly periodStart = DateOnly.FromDateTime(now);
            int periodDays = await GetSchedulingPeriodDaysAsync();
            DateOnly periodEnd = periodStart.AddDays(periodDays - 1);

            // The issue window reaches periodDays back before today. In the example above it runs
            // from the 2nd to the 17th.
            List<IssueNotification> issues = await GetIssueNotificationsAsync((DateOnly.FromDateTime(now.Date.AddDays(-periodDays))), periodEnd);
            bool typemitGebucht = await GetTypemitGebuchtSettingAsync();
            bool kapwaechter = await GetKapwaechterSettingAsync();

            // The query returns flat joined rows, one per combination of resource, day, work
            // order, operation, issue and text. They are regrouped in memory below.
            List<ResourceSchedulingRowDto> rows = await BuildSchedulingQuery(issues, periodStart, periodDays, typemitGebucht, kapwaechter)
                .ToListAsync();

            // The status per resource is the value GetStatusesAsync() returns,
            // carried onto every one of that resource's rows.
            Dictionary<string, string?> statusByResource = (await GetStatusesAsync())
                .ToDictionary(s => s.Code, s => s.Status, StringComparer.Ordinal);

            return rows
                .GroupBy(r => r.ResourceId)
                .Select(g =>
                {
                    // Resource-level fields repeat on every joined row, so the first row of the
                    // group carries them.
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
                                        // Work-order fields repeat across that order's operation
                                        // rows, so the first row is representative.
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
                                                                // Among an issue's rows, the one with the latest
                                                                // queue date supplies the issue fields. Rows with a
                                                                // null queue date sort after dated ones in a
                                                                // descending sort.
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
}
