using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using BeasBusiness.Data;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPool;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanning;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanningLink;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Models.System.SystemSetting;
using BeasBusiness.Models.BeasSysSetup;
using System.Collections.Concurrent;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    /// <summary>
    /// WorkOrders repository
    /// </summary>
    public partial class WorkOrdersService : IWorkOrdersRepository
    {
        private const decimal MaxSafeQuantity = 9007199254740991m;

        // sentinel date (same for every unscheduled work order)
        private static readonly DateTime NoScheduleSentinel = new DateTime(1900, 1, 1);

        /// <summary>
        /// Removes an additional work order from the capacity plan (entlasten): deletes its
        /// position/pool/planning/link rows and clears the header schedule to the sentinel without
        /// deleting the shop-floor records.
        /// </summary>
        /// <returns>False when the optional capacity-planning module is switched off.</returns>
        /// <exception cref="EntityNotFoundException">Thrown when the work order doesn't exist.</exception>
        public async Task<bool> RemoveFromCapacityPlanningAsync(int docEntry, CancellationToken ct = default)
        {
            // A missing setup row or a value other than "N" counts as switched on. Only an
            // explicit "N" in the global row, where the user is blank, turns the module off.
            var capacityModuleOff = string.Equals((await beasContext.BeasSysSetup.AsNoTracking()
                .Where(s => s.VariableId.Trim() == CapacityPlanningSetupKey && s.User.Trim() == "")
                .Select(s => s.Value).FirstOrDefaultAsync(ct))?.Trim(), "N", StringComparison.OrdinalIgnoreCase);
            if (capacityModuleOff) return false;

            var header = await beasContext.WorkOrders.FirstOrDefaultAsync(w => w.DocEntry == docEntry, ct)
                ?? throw new EntityNotFoundException("WORK_ORDER", docEntry);

            // The bulk deletes run straight against the database, outside the change tracker, and
            // commit before the header is saved. If SaveChangesAsync fails after them, the plan
            // rows are gone while the old dates stay.
            await beasContext.ResourceAllocations.Where(r => r.DocEntry == docEntry).ExecuteDeleteAsync(ct);
            await beasContext.WorkOrderPools.Where(p => p.DocEntry == docEntry).ExecuteDeleteAsync(ct);
            await beasContext.WorkOrderPlannings.Where(p => p.DocEntry == docEntry).ExecuteDeleteAsync(ct);
            await beasContext.WorkOrderPlanningLinks.Where(l => l.DocEntry == docEntry).ExecuteDeleteAsync(ct);

            // The sentinel date is what marks a work order as unscheduled here, not null.
            // ClearHeaderScheduleAsync uses null instead, because dispatch fills only empty dates.
            header.StartDate = NoScheduleSentinel;
            header.EndDate = NoScheduleSentinel;
            header.TimeCalculate = 0;
            await beasContext.SaveChangesAsync(ct);

            logger.LogInformation(
                "Work order {DocEntry} removed from capacity planning (entlasten): " +
                "plan deleted, schedule cleared.", docEntry);
            return true;
        }

        /// <summary>
        /// Runs the dispatch A_APL scheduler check without writing: resolves the routing, the work order header
        /// and the resource calendars, then asks the reader whether it can schedule.
        /// A refusal carries its reason key in the check DTO.
        /// </summary>
        public async Task<WorkOrderDispatchCheckDto> CanDispatchAsync(int docEntry, CancellationToken ct = default)
        {
            var workOrder = await ReadWorkOrderAsync(docEntry);
            // A null routing becomes 0. Calendars are loaded only for a positive routing while the
            // request is still live; otherwise the check runs with an empty calendar list.
            var routingDocEntry = workOrder.RoutingDocEntry ?? 0;
            IReadOnlyList<ResourceAvailabilityCalendarDB> calendars = [];
            if (routingDocEntry > 0 && !ct.IsCancellationRequested)
                calendars = dispatchCalendars;
            return dispatchReader.CanSchedule(lineReader, routingDocEntry, workOrder, calendars);
        }

        /// <summary>
        /// Side 2 of the takeover flow: schedules a work order with the dispatch A_APL runner
        /// and commits the filled positions, pools and allocations. dispatch only fills missing start
        /// dates, so an explicit dispatch clears the header schedule before the runner works. A refusal
        /// rolls the whole dispatch back and the response carries the refusal reason.
        /// </summary>
        public async Task<WorkOrderDispatchResultDto> DispatchAsync(int docEntry, string currentUser, CancellationToken ct = default)
        {
            var check = await CanDispatchAsync(docEntry, ct);
            if (!check.CanDispatch)
                return new WorkOrderDispatchResultDto { Scheduled = false, ReasonKey = check.ReasonKey ?? "WORK_ORDERS.DISPATCH_BLOCKED_GENERIC" };

            // This is read before the transaction and passed to the runner. A missing work order
            // yields the default priority id.
            var priorityId = await beasContext.WorkOrders.AsNoTracking()
                .Where(w => w.DocEntry == docEntry)
                .Select(w => w.PriorityId)
                .FirstOrDefaultAsync(ct);

            var runner = new BeasBusiness.Others.WorkOrders.DispatchRunner(
                beasContext, new BeasBusiness.Others.WorkOrders.DispatchPlanReader(beasContext),
                new BeasBusiness.Others.WorkOrders.ResourceCalendarReader(beasContext), logger);
            // Non-relational providers such as the in-memory store have no transaction. There the
            // cleared header and any partial runner writes stay, even when dispatch refuses.
            var transaction = beasContext.Database.IsRelational() ? await beasContext.Database.BeginTransactionAsync(ct) : null;
            try
            {
                // dispatch only works on an unplanned work order; clear the schedule override first and
                // flush, because the runner reloads the header from the store, not the change tracker.
                await ClearHeaderScheduleAsync(docEntry, currentUser, ct);

                var outcome = await runner.RunAsync(docEntry, priorityId, ct);
                if (!outcome.Scheduled)
                {
                    if (transaction is not null)
                        await transaction.RollbackAsync(ct);
                    logger.LogInformation("Dispatch of work order {DocEntry} refused: {Refusal} ({Detail})",
                        docEntry, outcome.Refusal, outcome.RefusalDetail);
                    return new WorkOrderDispatchResultDto
                    {
                        Scheduled = false,
                        ReasonKey = RefusalReasonKey(outcome.Refusal),
                        ReasonDetail = outcome.RefusalDetail
                    };
                }

                if (transaction is not null)
                    await transaction.CommitAsync(ct);
                logger.LogInformation("Dispatched work order {DocEntry}: {Positions} position(s), {Operations} operation(s), {Start} - {End}",
                    docEntry, outcome.PositionsScheduled, outcome.OperationsScheduled, outcome.StartDate, outcome.EndDate);
                return new WorkOrderDispatchResultDto
                {
                    Scheduled = true,
                    StartDate = outcome.StartDate,
                    EndDate = outcome.EndDate,
                    PositionsScheduled = outcome.PositionsScheduled,
                    OperationsScheduled = outcome.OperationsScheduled
                };
            }
            finally
            {
                if (transaction is not null)
                    await transaction.DisposeAsync();
            }
        }

        /// <summary>
        /// Resets header start/end date to unset. dispatch only fills an empty schedule, so an explicit dispatch
        /// has to clear any override first; the header update is flushed so the runner sees it.
        /// </summary>
        private async Task ClearHeaderScheduleAsync(int docEntry, string currentUser, CancellationToken ct)
        {
            var header = await beasContext.WorkOrders.FirstOrDefaultAsync(w => w.DocEntry == docEntry, ct);
            // A missing header is skipped without an error, and dispatch then goes on with
            // whatever the runner finds.
            if (header is null)
                return;
            header.StartDate = null;
            header.EndDate = null;
            // This is local server time, not UTC.
            header.ModifiedTimestamp = DateTime.Now;
            header.ModifiedUser = currentUser;
            await beasContext.SaveChangesAsync(ct);
        }

        private static string RefusalReasonKey(BeasBusiness.Others.WorkOrders.DispatchRefusal refusal) => refusal switch
        {
            BeasBusiness.Others.WorkOrders.DispatchRefusal.LeadTimeMethod => "WORK_ORDERS.DISPATCH_REFUSED_LEAD_TIME_METHOD",
            BeasBusiness.Others.WorkOrders.DispatchRefusal.UnportedFeature => "WORK_ORDERS.DISPATCH_REFUSED_UNSUPPORTED_ROUTING",
            BeasBusiness.Others.WorkOrders.DispatchRefusal.DoesNotFit => "WORK_ORDERS.DISPATCH_REFUSED_DOES_NOT_FIT",
            _ => "WORK_ORDERS.DISPATCH_BLOCKED_GENERIC"
        };

        /// <summary>
        /// Takes a calculated list over into a work order (side 2). The work order opens with the header's
        /// default number range, the calculation's BOM and routing lines are copied line by line, and the cost is
        /// carried as a manual total plus one immutable WIP account entry. The dispatch A_APL scheduler runs as well;
        /// without a cancellable request it uses its own thirty-second time limit, and when dispatch then refuses,
        /// scheduling and only that falls back to manual.
        /// </summary>
        public async Task<WorkOrderFromCalculationResultDto> TakeOverCalculationAsync(int docEntry, WorkOrderFromCalculationRequestDto request, string currentUser, CancellationToken ct = default)
        {
            var calculation = await beasContext.Precalculations.AsNoTracking()
                .FirstOrDefaultAsync(p => p.Id == request.PrecalculationId, ct)
                ?? throw new EntityNotFoundException("PRECALCULATION", request.PrecalculationId);

            var structure = await beasContext.PrecalculationStructures.AsNoTracking()
                .Where(line => line.PrecalculationId == request.PrecalculationId)
                .OrderBy(line => line.BuchnrId)
                .ToListAsync(ct);

            // A null or empty list means nothing gets backfilled, and the calculation lines are
            // used exactly as stored.
            var itemCodes = request.MissingMaterialItemCodes is { Count: > 0 }
                ? request.MissingMaterialItemCodes
                : [];
            if (itemCodes.Count > 0)
            {
                // This writes directly to the database before the take-over transaction is opened.
                // The backfilled item codes stay even when the take-over is later refused or
                // rolled back.
                await ApplyCalculationItemCodesAsync(request.PrecalculationId, structure, itemCodes, ct);
                logger.LogInformation(
                    "Material item codes were backfilled from precalculation {CalculationNumber} (id {CalculationId}). " +
                    "Work order lines built later from this calculation get these materials, so the work order shows " +
                    "this list.",
                    calculation.Calculationnberkst,
                    request.PrecalculationId);
            }

            var routingLines = await beasContext.PrecalculationRoutingLines.AsNoTracking()
                .Where(line => line.PrecalculationId == request.PrecalculationId)
                .OrderBy(line => line.HourStep)
                .ToListAsync(ct);
            // Rounding happens after the backfill, so the builder only sees values at the column
            // scale. For example, 1.23456 in a scale-4 column becomes 1.2346.
            RoundDecimalsToColumnScale(structure);
            RoundDecimalsToColumnScale(routingLines);

            var settings = await LoadFromCalculationSettingsAsync();
            var lookups = await LoadFromCalculationLookupsAsync(calculation, structure, ct);

            var build = new BeasBusiness.Others.WorkOrders.FromCalculation.WorkOrderFromCalculationBuilder();
            var built = build.Build(docEntry, request, calculation, structure, routingLines,
                lookups.Items, lookups.BillOfMaterials, lookups.Resources, lookups.GlAccounts, settings, currentUser);
            if (built.Refusal is { } refusal)
            {
                return new WorkOrderFromCalculationResultDto
                {
                    WorkOrderCreated = false,
                    CalculationQuantity = built.Header!.PlannedQuantity ?? 0m,
                    ReasonKey = refusal.ReasonKey,
                    ReasonDetail = refusal.Detail
                };
            }

            var result = built.Header!;
            // the work order opens on the unscheduled marker until dispatch schedules it.
            result.StartDate ??= NoScheduleSentinel;
            result.EndDate ??= NoScheduleSentinel;
            result.TimeCalculate ??= 0;

            using var followUpBudget = new CancellationTokenSource(FromCalculationFollowUpBudget);
            // A caller token that can be cancelled is used as it stands, and the thirty-second
            // budget then never applies. The budget only bounds dispatch when the request has no
            // cancellable token, for example when ct is CancellationToken.None.
            var cancelToken = ct.CanBeCanceled ? ct : followUpBudget.Token;

            var transaction = beasContext.Database.IsRelational()
                ? await beasContext.Database.BeginTransactionAsync(ct)
                : null;
            try
            {
                await beasContext.WorkOrders.AddAsync(result, ct);
                if (!TableOpsFollowUp.IsOff(built.Bom))
                {
                    await beasContext.WorkOrderBillOfMaterials.AddAsync(built.Bom!, ct);
                    await beasContext.WorkOrderBillOfMaterialCostItems.AddRangeAsync(built.CostItems, ct);
                }
                await beasContext.WorkOrderRoutingLines.AddRangeAsync(built.RoutingLines, ct);
                if (!TableOpsFollowUp.IsOff(built.Journal))
                    await beasContext.WorkOrderJournals.AddAsync(built.Journal!, ct);
                // The header has to be flushed here, because the runner links its rows to the
                // saved header.
                await beasContext.SaveChangesAsync(ct);
                if (transaction is not null)
                    await transaction.CreateSavepointAsync("BeforeDispatch", ct);
                // dispatch commits through the same database transaction, so it must run
                // only after the header that it links to is saved here.
                BeasBusiness.Others.WorkOrders.DispatchOutcome dispatched;
                try
                {
                    // The runner is bound to this context, so its writes join the open
                    // transaction.
                    dispatchRunner.Prepare(beasContext);
                    dispatched = await dispatchRunner.RunAsync(docEntry, result.PriorityId, cancelToken);
                }
                catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                {
                    // Follow-up dispatch work missed its budget; the work order stays unscheduled.
                    logger.LogWarning("Take-over of calculation {CalculationId} for work order {DocEntry}: dispatch exceeded its time budget, the work order stays unscheduled",
                        request.PrecalculationId, docEntry);
                    // A budget timeout is reported like a "does not fit" refusal, with "timeout"
                    // as its detail, so callers map it to the same reason key.
                    dispatched = new BeasBusiness.Others.WorkOrders.DispatchOutcome
                    {
                        Refusal = BeasBusiness.Others.WorkOrders.DispatchRefusal.DoesNotFit,
                        RefusalDetail = "timeout"
                    };
                }

                // A refusal or a timeout rolls back only the dispatch writes. The header, BOM,
                // routing lines and journal saved above are committed in every case, so the
                // result below reports WorkOrderCreated = true.
                if (!dispatched.Scheduled && transaction is not null)
                    await transaction.RollbackToSavepointAsync("BeforeDispatch", ct);
                if (transaction is not null)
                    await transaction.CommitAsync(ct);

                logger.LogInformation("Work order {DocEntry} taken over from calculation {CalculationId}: {Lines} line(s), cost {Cost}, start {Start}, end {End}, scheduling {Scheduling}",
                    docEntry, request.PrecalculationId, built.RoutingLines.Count, result.ManualTotalCosts, result.StartDate, result.EndDate,
                    dispatched.Scheduled ? "dispatch" : dispatched.RefusalDetail ?? dispatched.Refusal.ToString());

                // A follow-up timeout and the dispatch result map to one attempt outcome.
                var attemptOutcome = BeasBusiness.Models.WorkOrder.WorkOrderHelperExtensions.MapTakeOverAttemptOutcome(
                    built.FollowUpTimedOut,
                    dispatched.Scheduled,
                    !dispatched.Scheduled,
                    failedOut: false);

                var watchdogTimedOut = LongRunningOperationFollowUpFlag.TryMarkFromForeground(
                    docEntry, BeasBusiness.Models.WorkOrder.WorkOrderFollowUpWatchdogDto.PhaseTakeOver, attemptOutcome);

                return new WorkOrderFromCalculationResultDto
                {
                    WorkOrderCreated = true,
                    DocNumber = result.DocNum,
                    DocEntry = docEntry,
                    CalculationQuantity = result.PlannedQuantity ?? 0m,
                    ManualTotalCosts = result.ManualTotalCosts,
                    StartDate = result.StartDate,
                    EndDate = result.EndDate,
                    Scheduled = dispatched.Scheduled,
                    ReasonKey = dispatched.Scheduled ? null : RefusalReasonKey(dispatched.Refusal),
                    ReasonDetail = dispatched.RefusalDetail,
                    AttemptOutcome = attemptOutcome,
                    FollowUpWatchdogTimedOut = watchdogTimedOut
                };
            }
            finally
            {
                if (transaction is not null)
                    await transaction.DisposeAsync();
            }
        }

        /// <summary>
        /// Lines of a precalculation that have no assigned material yet: a material line with nothing in the
        /// item number column. These lines book no stock movement until a material number is entered.
        /// </summary>
        public async Task<List<WorkOrderFromCalculationMissingItemDto>> GetCalculationLinesWithoutItemCodeAsync(int precalculationId, CancellationToken ct = default)
        {
            var structure = await beasContext.PrecalculationStructures.AsNoTracking()
                .Where(line => line.PrecalculationId == precalculationId)
                .OrderBy(line => line.BuchnrId)
                .ToListAsync(ct);
            RoundDecimalsToColumnScale(structure);

            return structure
                .Where(IsMaterialWithoutItemCode)
                .Select(line => new WorkOrderFromCalculationMissingItemDto
                {
                    BuchnrId = line.BuchnrId,
                    CostsTypeId = line.CostsTypeId!.Value,
                    ItemCode = line.ItemCode ?? string.Empty,
                    BillOfMaterialName = line.DisplayNameSpecial ?? line.Description,
                    QuantityPerSet = line.QuantityPerSet ?? 0m,
                    QuantityPerSetWithScrap = line.QuantityPerSetWithScrap ?? 0m,
                    UnitKst = line.UnitKst ?? 0m,
                    BillOfMaterialCosts = line.BillOfMaterialCosts ?? 0m,
                    ScrapPercentage = line.ScrapPercentage ?? 0m
                })
                .ToList();
        }

        /// <summary>
        /// The master data the take-over resolves against, in one place: calculation group and type labels,
        /// system number range, item prices, bill of material revisions and resource cost defaults.
        /// </summary>
        private async Task<BeasBusiness.Others.WorkOrders.FromCalculation.WorkOrderFromCalculationLookups> LoadFromCalculationLookupsAsync(PrecalculationDB calculation, List<PrecalculationStructureDB> structure, CancellationToken ct)
        {
            var calculationGroup = await beasContext.SelectElement.AsNoTracking()
                .Where(s => s.SelectTable == CalculationGroupCalculationGroupDB.SELECTION_TABLE && s.SelectColumn == CalculationGroupCalculationGroupDB.SELECTION_COLUMN)
                .Select(s => new { s.ColumnIdentifier, s.ColumnValue })
                .FirstOrDefaultAsync(ct);

            var calculationType = calculation.Calculationsartkst is { } artId
                ? await beasContext.TextSelectElements.AsNoTracking()
                    .Where(t => t.SelectTable == PrecalculationDB.SELECTION_TABLE
                        && t.SelectColumn == PrecalculationDB.SELECTION_COLUMN_CALCULATION_TYPE
                        && t.NumericValue == artId)
                    .Select(t => t.TextValue)
                    .FirstOrDefaultAsync(ct)
                : null;

            // The first global range, the one with a null group, by id is used. When no range
            // exists, the builder gets null.
            var numberRange = await beasContext.NumberRanges.AsNoTracking()
                .Where(r => r.ObjectCode == WorkOrderDB.NUMBER_RANGE_OBJECT_CODE && r.GroupCode == null)
                .OrderBy(r => r.NumberRangeId)
                .Select(r => new { r.NumberRangeId, r.DefaultNumberRange })
                .FirstOrDefaultAsync(ct);

            // Only material lines with a non-empty item code are looked up. Blank codes would
            // match nothing in the item master.
            var materialNumbers = structure
                .Where(line => line.CostsTypeId == (int)BeasBusiness.Models.Precalculation.CalculationCostsType.MATERIAL
                    && line.ItemCode != null && line.ItemCode != "")
                .Select(line => line.ItemCode!)
                .Distinct()
                .ToList();
            var resourceCosts = structure
                .Where(line => line.CostsTypeId == (int)BeasBusiness.Models.Precalculation.CalculationCostsType.RESOURCE_COSTS)
                .ToList();
            var resources = await ResolveResourceStatesAsync(resourceCosts, calculation.PlantId, ct);

            // The comparison has to be translated by the provider. The list is ordered by code and
            // newest ValidFrom first, so the current account comes first for each code.
            var glAccounts = await beasContext.GlAccounts.AsNoTracking()
                .Where(account => account.DocumentNumberType == "L" || account.DocumentNumberType == "l")
                .OrderBy(account => account.Code)
                .ThenByDescending(account => account.ValidFrom)
                .ToListAsync(ct);

            return new BeasBusiness.Others.WorkOrders.FromCalculation.WorkOrderFromCalculationLookups
            {
                CalculationGroupLabel = calculationGroup is null
                    ? null
                    : $"{calculationGroup.ColumnIdentifier} - {calculationGroup.ColumnValue}",
                CalculationTypeLabel = calculationType,
                NumberRange = numberRange is null
                    ? null
                    : (numberRange.NumberRangeId, numberRange.DefaultNumberRange),
                Items = materialNumbers.Count == 0
                    ? []
                    : await beasContext.Items.AsNoTracking()
                        .Where(item => materialNumbers.Contains(item.ItemCode))
                        .ToListAsync(ct),
                BillOfMaterials = materialNumbers.Count == 0
                    ? []
                    : await beasContext.BillOfMaterials.AsNoTracking()
                        .Where(bom => materialNumbers.Contains(bom.ItemCode) && (bom.Active == null || bom.Active == "Y"))
                        .OrderBy(bom => bom.ItemCode).ThenByDescending(bom => bom.Revision).ThenByDescending(bom => bom.ValidFrom)
                        .ToListAsync(ct),
                // Resolved per cost line, because every resource/cost center pair carries its own cost defaults.
                Resources = resources,
                // GL account codes are resolved by code and document type.
                GlAccounts = glAccounts
            };
        }
    }
}
