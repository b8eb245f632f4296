/*
 * Checks whether one work order can be dispatched, and builds a work order from a precalculation.
 * CheckDispatch defines several database queries and runs them together inside one awaited query.
 * It then turns each true flag or non-null count into a localized message, and an empty message
 * list means the order passes. PerformCalculationFromWorkOrderFromCalculation drives creation: it
 * loads the precalculation and gathers warnings through BuildWarningsAsync. It then runs
 * BuildInputAsync, the synthesizer, WIP account resolution and TryLinkToPrecalculationAsync in
 * that order. BuildInputAsync can delete precalculation structure rows and re-anchor units before
 * it reads the structure, so its writes come before the build.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeStamp;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Others.WorkOrders.FromCalculation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using BeasBusiness.Models.Account;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrdersService : IWorkOrdersRepository
    {
        /// <summary>
        /// Throws when no work order has docEntry, because the final query uses SingleAsync. The
        /// order's status value picks the group of checks that runs. "Abgebrochen" and
        /// "Geschlossen" count as aborted. Those two plus "Freigegeben" count as dispatched, and
        /// any other value counts as not dispatched. For example, an order in "Freigegeben" with no
        /// project that is not closed gets only the open-times and booked-times checks.
        /// </summary>
        public async Task<WorkOrderDispatchCheckDto> CheckDispatch(int docEntry, CancellationToken ct = default)
        {
            var today = DateTime.Today;
            // The single key is wrapped in a collection so every subquery below can filter with
            // the same Contains test.
            IReadOnlyCollection<int> docEntries = new[] { docEntry };

            // None of these queries runs here; each is only executed as part of the query awaited
            // below. An operation counts as recorded when its line end flag is "Y" or its
            // remaining time is "0".
            var recordedOperations = beasContext.WorkOrdersRouting
                .Where(o => docEntries.Contains(o.ProductionOrder))
                .Where(o => o.LineEnd == "Y" || o.RemainingTime == "0");

            // The correlated Any limits this to the item of this work order, so it is non-empty
            // only when the order's own item has Active "N".
            var inactiveItems = beasContext.Items
                .Where(i => i.Active == "N")
                .Where(i => beasContext.WorkOrders.Any(wo => docEntries.Contains(wo.DocEntry) && wo.Item == i.ItemCode));

            var bookedTimes = beasContext.ProductionTimes
                .Where(t => t.ReportingTarget == (int)ReportingTarget.WorkOrder
                         && docEntries.Contains(t.ReportingObject));

            var openTimeReceipts = beasContext.WorkOrdersTimeStamps
                .Where(ts => ts.Type == (int)WorkOrderTimeStampType.TIME_RECEIPT && ts.Status == (int)WorkOrderTimeStampStatus.OPEN
                          && docEntries.Contains(ts.WorkOrderDocEntry));
            var materials = beasContext.WorkOrdersMaterial.Where(m => docEntries.Contains(m.ProductionOrder));

            // Returns the DocEntry of rows picked from stock or by independent procurement; the
            // warehouse count uses it to admit those rows next to the three explicit pick types.
            static IQueryable<int> looseRows(IQueryable<WorkOrderMaterialDB> q) => q
                .Where(m => m.PickType == (int)WorkOrderMaterialPickType.STOCK
                            || m.PickType == (int)WorkOrderMaterialPickType.INDEPENDENT_PROCUREMENT)
                .Select(m => m.DocEntry);

            // The DefaultIfEmpty joins keep the work order row when no status value, item or time
            // type matches; tt != null then turns the date checks off for orders without a time
            // type.
            var check = await (
                    from wo in beasContext.WorkOrders.Where(w => w.DocEntry == docEntry).AsNoTracking()
                    from ov in beasContext.WorkOrdersStatusValues.Where(v => v.Code == wo.DocumentStatus).AsNoTracking().DefaultIfEmpty()
                    from it in beasContext.Items.Where(i => i.ItemCode == wo.Item).AsNoTracking().DefaultIfEmpty()
                    from tt in beasContext.TimeTypes.Where(t => t.Code == it.TimeType).AsNoTracking().DefaultIfEmpty()
                    let abortedNow = ov.Value == "Abgebrochen" || ov.Value == "Geschlossen"
                    let notDispatched = ov.Value != "Freigegeben" && ov.Value != "Abgebrochen" && ov.Value != "Geschlossen"
                    let hasProject = wo.Project != null && wo.Project != ""
                    let closed = wo.Closed == "Y"
                    let hasReservation = beasContext.Reservations.Any(r => docEntries.Contains(r.ProductionOrder))
                    let materialsExist = materials.Any()
                    select new
                    {
                        // Each flag and count repeats its own guard, so values outside their
                        // status group come back false or null. The counts are null, not zero,
                        // when skipped, and only null suppresses their message below; a computed
                        // count of 0 still adds one. Example: three material rows, one STOCK with
                        // an empty warehouse, one CONSUMPTION with an empty warehouse and one
                        // MATERIALS_ONLY with a warehouse set, give materialWithoutWarehouseCount
                        // 1.
                        aborted = abortedNow,
                        openTimes = (abortedNow || !notDispatched) && !hasProject && !closed && recordedOperations.Any(),
                        bookedTimesExist = (abortedNow || !notDispatched) && !hasProject && !closed
                            && (inactiveItems.Any() || bookedTimes.Any()),
                        hasOpenReceipts = abortedNow && !closed && openTimeReceipts.Any(),
                        startDateApplies = notDispatched && !abortedNow && !closed && tt != null && tt.IgnoreDatesFrom == null && !hasReservation,
                        endDateApplies = notDispatched && !abortedNow && !closed && tt != null && tt.IgnoreDatesFromBackwards == null && !hasReservation,
                        startDate = notDispatched && !abortedNow && !closed && tt != null && tt.IgnoreDatesFrom == null && !hasReservation
                            ? (wo.StartDate ?? ((DateTime?)null)) : null,
                        endDate = notDispatched && !abortedNow && !closed && tt != null && tt.IgnoreDatesFromBackwards == null && !hasReservation
                            ? (wo.DueDate ?? ((DateTime?)null)) : null,
                        abortedReservationCount = abortedNow && !closed && hasReservation && materialsExist
                            ? beasContext.Reservations.Count(r => docEntries.Contains(r.ProductionOrder))
                            : (int?)null,
                        notDispatchedReservationCount = notDispatched && !abortedNow && !closed
                            && (hasProject || wo.IsClosedForSap == "Y")
                            ? beasContext.Reservations.Count(r => docEntries.Contains(r.ProductionOrder))
                            : (int?)null,
                        materialWithoutWarehouseCount = notDispatched && !abortedNow && !closed && !hasProject && wo.IsClosedForSap != "Y" && materialsExist
                            ? (materials.Where(m =>
                                    m.PickType != (int)WorkOrderMaterialPickType.CONSUMPTION
                                    && (m.IssuingWarehouse == null || m.IssuingWarehouse == ""))
                               .Where(m =>
                                    (m.PickType == (int)WorkOrderMaterialPickType.MATERIALS_AND_OPERATIONS ||
                                     m.PickType == (int)WorkOrderMaterialPickType.SUB_ORDER ||
                                     m.PickType == (int)WorkOrderMaterialPickType.MATERIALS_ONLY)
                                    || looseRows(materials).Contains(m.DocEntry))
                               .Count())
                            : (int?)null,
                    }
                ).SingleAsync(ct);

            var (aborted, openTimes, bookedTimesExist, hasOpenReceipts, startDate, endDate,
                 abortedReservationCount, notDispatchedReservationCount, materialWithoutWarehouseCount)
                = (check.aborted, check.openTimes, check.bookedTimesExist, check.hasOpenReceipts, check.startDate, check.endDate,
                   check.abortedReservationCount, check.notDispatchedReservationCount, check.materialWithoutWarehouseCount);

            // Messages are added in a fixed order: status, times, receipts, dates, reservations,
            // warehouses.
            var issues = new System.Collections.Generic.List<string>();
            if (aborted) issues.Add(ResourceMessage.Get("WorkOrderDispatchAborted").Value);
            if (openTimes) issues.Add(ResourceMessage.Get("WorkOrderDispatchOpenTimes").Value);
            if (bookedTimesExist) issues.Add(ResourceMessage.Get("WorkOrderDispatchBookedTimes").Value);
            if (hasOpenReceipts) issues.Add(ResourceMessage.Get("WorkOrderDispatchOpenReceipts").Value);
            // A null date is reported as missing only when the date check applied, so a closed or
            // released order is not reported as missing its start and end date.
            if (check.startDateApplies && startDate == null) issues.Add(ResourceMessage.Get("WorkOrderDispatchMissingStartDate").Value);
            if (check.endDateApplies && endDate == null) issues.Add(ResourceMessage.Get("WorkOrderDispatchMissingEndDate").Value);
            // The two reservation counts have opposite guards on abortedNow, so at most one
            // reservation message is added.
            if (abortedReservationCount != null)
                issues.Add(ResourceMessage.Get("WorkOrderDispatchReservationsPresent", $"{abortedReservationCount}").Value);
            if (notDispatchedReservationCount != null)
                issues.Add(ResourceMessage.Get("WorkOrderDispatchReservationsPresent", $"{notDispatchedReservationCount}").Value);
            if (materialWithoutWarehouseCount != null)
                issues.Add(ResourceMessage.Get("WorkOrderDispatchRowsWithoutWarehouse", $"{materialWithoutWarehouseCount}").Value);

            // The check passes only when no message was added; the same list is returned in both
            // cases.
            return new WorkOrderDispatchCheckDto(issues.Count == 0, issues);
        }

        /// <summary>
        /// Writes the new work order's DocEntry, as text, into the precalculation's
        /// ProductionOrder. Only when that row existed does it copy the precalculation id, the
        /// requested project and the calculation's item onto the work order. Both writes use
        /// ExecuteUpdateAsync, which updates the database directly and bypasses the change tracker.
        /// </summary>
        private async Task<bool> TryLinkToPrecalculationAsync(
            WorkOrderFromCalculationRequestDto request,
            WorkOrderFromCalculationInput input,
            PrecalculationDB calculation,
            CancellationToken ct)
        {
            var productionOrder = input.Header.DocEntry.ToString();

            var updated = await beasContext.Precalculations
                .Where(p => p.Id == request.PrecalculationId)
                .ExecuteUpdateAsync(s =>
                {
                    s.SetProperty(x => x.ProductionOrder, productionOrder);
                }, ct);

            // Zero affected rows means no precalculation has that id; the work order is then left
            // without a link and without the project and item copied below.
            if (updated == 0)
            {
                logger.LogInformation(
                    "WO-from-calc: PrecalculationId {CalcId} no longer exists; creating WO {Wo} without link.",
                    request.PrecalculationId, input.Header.DocEntry);
                return false;
            }

            await beasContext.WorkOrders
                .Where(w => w.DocEntry == request.DocEntry)
                .ExecuteUpdateAsync(s =>
                {
                    s.SetProperty(x => x.PrecalculationId, (int?)request.PrecalculationId)
                     .SetProperty(x => x.Project, input.Project)
                     .SetProperty(x => x.Item, calculation.ItemCode);
                }, ct);

            return true;
        }

        /// <summary>
        /// Collects warnings as strings of the form "Key" or "Key:detail", with item codes joined
        /// by "|". It checks structure rows of cost element kind "M" or "S" for item data, rows of
        /// kind "L" for time types, and the additional cost rate row. The last entry is always
        /// GeneralCostPriorityActive, which the caller ignores when deciding whether to stop.
        /// </summary>
        private async Task<global::System.Collections.Generic.List<string>> BuildWarningsAsync(
            int precalculationId, CancellationToken ct)
        {
            var warnings = new System.Collections.Generic.List<string>();

            var entered = await beasContext.PrecalculationStructure.AsNoTracking()
                .Where(p => p.PrecalculationId == precalculationId
                         && (p.CostElementKind == "M" || p.CostElementKind == "S"))
                .ToListAsync(ct);
            // Trimmed, non-empty item codes of those rows without duplicates. The set filters the
            // item queries and serves as the membership test in the unit check below.
            var enteredOtherwise = entered
                .Select(r => r.ItemCode?.Trim())
                .Where(c => !string.IsNullOrEmpty(c))
                .Select(c => c!)
                .ToHashSet();

            var itemCodes = enteredOtherwise.ToList();
            var items = await beasContext.Items.AsNoTracking()
                .Where(i => itemCodes.Contains(i.ItemCode))
                .Select(i => new { i.ItemCode, i.SetGlAccountsBy, i.ItemsGroupCode })
                .ToListAsync(ct);
            // Flags items whose accounts are set by "M" with no item group.
            var offendingItemCodes = items
                .Where(i => i.SetGlAccountsBy == "M" && i.ItemsGroupCode == null)
                .Select(i => i.ItemCode.Trim()).ToList();

            // Only items entered in an input unit that differs from their unit go through the
            // unit-of-measure group check.
            var itemInputUnits = entered
                .Where(r => r.Unit != null && r.InputUnit != null
                         && r.InputUnit != r.Unit
                         && !string.IsNullOrWhiteSpace(r.ItemCode))
                .Select(r => r.ItemCode.Trim())
                .Distinct()
                .ToList();

            if (itemInputUnits.Count > 0)
            {
                var itemUgp = await beasContext.Items.AsNoTracking()
                    .Where(i => itemInputUnits.Contains(i.ItemCode))
                    .Select(i => new { i.ItemCode, i.UoMGroupEntry })
                    .ToListAsync(ct);

                var groups = itemUgp
                    .Where(i => i.UoMGroupEntry.HasValue && enteredOtherwise.Contains(i.ItemCode.Trim()))
                    .Select(i => i.UoMGroupEntry!.Value)
                    .Distinct()
                    .ToList();

                var units = await beasContext.Units.AsNoTracking()
                    .Where(u => groups.Contains(u.UgpEntry))
                    .Select(u => new { u.UgpEntry, u.UomName })
                    .ToListAsync(ct);

                // An item fails when no unit of its UoM group has a name; items without a group
                // are skipped. Failing items join the account list, so an item can appear twice
                // there, which is why the codes are deduplicated when joined.
                foreach (var item in itemUgp.Where(i => enteredOtherwise.Contains(i.ItemCode.Trim()) && i.UoMGroupEntry.HasValue))
                {
                    var hasUom = units.Any(u => u.UgpEntry == item.UoMGroupEntry && u.UomName != null);

                    if (!hasUom) offendingItemCodes.Add(item.ItemCode);
                }
            }

            if (offendingItemCodes.Count > 0)
            {
                warnings.Add($"ItemMissingGkAccount:{string.Join("|", offendingItemCodes.Distinct())}");
            }

            // Material lines for the entered items whose WarehouseWithInventoryValue is anything
            // but "Y", including null, are reported by trimmed item code.
            var materialLines = await beasContext.ItemsMaterials.AsNoTracking()
                .Where(l => enteredOtherwise.Contains(l.ItemCode!))
                .Select(l => new { l.ItemCode, l.WarehouseWithInventoryValue })
                .ToListAsync(ct);
            var gkViolations = materialLines
                .Where(l => l.WarehouseWithInventoryValue != "Y")
                .Select(l => l.ItemCode!.Trim())
                .Distinct()
                .ToList();
            if (gkViolations.Count > 0)
                warnings.Add($"ItemGkWarehouseNotInventory:{string.Join("|", gkViolations)}");

            // Time type codes of "L" rows are compared to existing codes ignoring case; null or
            // empty codes are never reported.
            var timeTypes = await beasContext.PrecalculationStructure.AsNoTracking()
                .Where(r => r.PrecalculationId == precalculationId && r.CostElementKind == "L")
                .Select(r => r.TimeTypeId).Distinct().ToListAsync(ct);
            var knownTimeTypes = new HashSet<string>(
                (await beasContext.TimeTypes.AsNoTracking().Select(t => t.Code).ToListAsync(ct)),
                StringComparer.OrdinalIgnoreCase);
            foreach (var c in timeTypes.Where(c => !string.IsNullOrEmpty(c) && !knownTimeTypes.Contains(c)))
                warnings.Add($"UnknownTimeType:{c}");

            // SingleOrDefaultAsync throws when the table holds more than one row. Priority is
            // General only when both percentages are set; a missing row or any null percentage
            // gives WorkCenters. Example: GkPercent 5 with VkPercent null gives WorkCenters.
            var generalRow = await beasContext.AdditionalCostRates.AsNoTracking()
                .Select(t => new { Code = t.AdditionalCost.Code, t.GkPercent, t.VkPercent })
                .SingleOrDefaultAsync(ct);
            if (generalRow == null)
            {
                warnings.Add("GeneralCostPriorityRowMissing");
            }
            var activePriority = generalRow == null
                ? AdditionalCostPriority.WorkCenters
                : generalRow.GkPercent != null && generalRow.VkPercent != null
                    ? AdditionalCostPriority.General
                    : AdditionalCostPriority.WorkCenters;
            warnings.Add($"GeneralCostPriorityActive:{activePriority}");

            return warnings;
        }

        /// <summary>
        /// Without OverrideWarnings, any warning stops creation and the warnings are returned with
        /// Success false. The active-priority entry that BuildWarningsAsync always adds is only
        /// information and does not stop it. With an override, the preview hash must still match,
        /// otherwise the method throws. On that path warnings are rebuilt only so they can be returned.
        /// </summary>
        internal async Task<WorkOrderFromCalculationResult> PerformCalculationFromWorkOrderFromCalculation(
            WorkOrderFromCalculationRequestDto request,
            CancellationToken ct = default)
        {
            // A missing precalculation stops everything before any write; the loaded row supplies
            // the item code for logs and for TryLinkToPrecalculationAsync.
            var calculation = await beasContext.Precalculations
                .AsNoTracking()
                .FirstOrDefaultAsync(p => p.Id == request.PrecalculationId, ct)
                ?? throw new InvalidOperationException(
                    $"Precalculation {request.PrecalculationId} not found.");

            System.Collections.Generic.List<string>? warnings;
            // Presence of OverrideWarnings selects this branch, not its value, so a false value
            // also skips the stop-on-warning check.
            if (request.OverrideWarnings.HasValue)
            {
                if (!await ValidateRequestOverrideAsync(request, ct))
                {
                    logger.LogWarning(
                        "WO-from-calc: hash mismatch for {ItemCode}; precalc rows changed since user opened preview.",
                        calculation.ItemCode);
                    throw new InvalidOperationException("PrecalculationGroupHashMismatch");
                }

                warnings = await BuildWarningsAsync(request.PrecalculationId, ct);
            }
            else
            {
                warnings = await BuildWarningsAsync(request.PrecalculationId, ct);
                // Only warnings other than the GeneralCostPriorityActive entry stop creation,
                // matched by prefix.
                if (warnings.Any(w => !w.StartsWith("GeneralCostPriorityActive:")))
                {
                    logger.LogWarning(
                        "WO-from-calc: warnings for {ItemCode}: {Warnings}",
                        calculation.ItemCode, string.Join("|", warnings));
                    // BuildWarningsAsync only reads, so returning here leaves the database
                    // unchanged.
                    return new WorkOrderFromCalculationResult(
                        Success: false, WarningsFired: false, Warnings: warnings);
                }
            }

            var input = await BuildInputAsync(request, ct);
            var built = WorkOrderFromCalculationSynthesizer.BuildResult(input);

            // Receives the built result, so it runs after BuildResult and before the link step.
            await ResolveWipAccountsAsync(built, ct);

            // A false result does not fail creation; the result still has Success true, with
            // CalculationLinked false.
            var linked = await TryLinkToPrecalculationAsync(request, input, calculation, ct);

            logger.LogInformation(
                "WO-from-calc: DocEntry={Doc} positions={Positions} routing={Routing} materials={Materials} linked={Linked}",
                input.Header.DocEntry, built.Quantities.Count,
                built.OperationsCreated, built.MaterialsCreated, linked);

            return new WorkOrderFromCalculationResult(
                Success: true, WarningsFired: false, Warnings: warnings,
                WorkOrderBuilt: built, CalculationLinked: linked);
        }

        private async Task<WorkOrderFromCalculationInput> BuildInputAsync(
            WorkOrderFromCalculationRequestDto request,
            CancellationToken ct)
        {
            // Reloads the precalculation with FirstAsync, which throws if the row is gone by now.
            var calculation = await beasContext.Precalculations
                .AsNoTracking()
                .FirstAsync(p => p.Id == request.PrecalculationId, ct);

            logger.LogDebug(
                "[WO-FromCalc] Loaded PrecalcDB Id={Id} ItemCode={ItemCode} UOM={UoM} Project={Project} Remark={Remark}",
                calculation.Id, calculation.ItemCode, calculation.UoM,
                calculation.Project, calculation.Remark);

            // Rows of kind "M" or "S" whose item code is a key of GroupMissingItemDataByItemCode,
            // ignoring case, are removed and saved at once. This query is tracked so that Remove
            // works, and the save happens before the structure is read below, so that read no
            // longer contains them.
            if (request.GroupMissingItemDataByItemCode != null)
            {
                var missingItemCodes = new HashSet<string>(
                    request.GroupMissingItemDataByItemCode.Keys,
                    StringComparer.OrdinalIgnoreCase);

                var structureRows = await beasContext.PrecalculationStructure
                    .Where(r => r.PrecalculationId == request.PrecalculationId
                                && (r.CostElementKind == "M" || r.CostElementKind == "S")
                                && r.ItemCode != null)
                    .ToListAsync(ct);

                foreach (var row in structureRows)
                {
                    if (row.ItemCode != null && missingItemCodes.Contains(row.ItemCode))
                        beasContext.PrecalculationStructure.Remove(row);
                }
                if (structureRows.Count > 0) await beasContext.SaveChangesAsync(ct);
            }

            var item = await beasContext.Items
                .AsNoTracking()
                .FirstAsync(i => i.ItemCode == calculation.ItemCode, ct);

            // Only items with BasedOnUnit "A" go through re-anchoring; a non-null result is only
            // logged.
            if (item.BasedOnUnit == "A")
            {
                var settings = await GetSapPrecalculationSettingsAsync(ct);
                var reverted = await ReAnchorToCanonicalDenominatorAsync(
                    request.PrecalculationId, calculation.UoM, settings, ct);
                if (reverted != null)
                    logger.LogDebug(
                        "[WO-FromCalc] reverted re-anchor: UoM {Uom} restored, {Rows} rows",
                        reverted.CanonicalUom, reverted.RowsChanged);
            }

            // The item's BasedOnUnit, the calculation's net weight and the item's amount per unit
            // go to the evaluator; qAmount is taken from the item unchanged.
            var uAmount = CommonFormulaEvaluatorService.ResolveUAmount(
                item.BasedOnUnit, calculation.MaterialNetWeight, item.AmountPerUnit);

            var qAmount = item.BasedOnQuantity;

            // Read after the deletions and re-anchoring above and ordered by SortOrder, so the
            // synthesizer sees the rows in that order.
            var structure = await beasContext.PrecalculationStructure
                .AsNoTracking()
                .Where(r => r.PrecalculationId == request.PrecalculationId)
                .OrderBy(r => r.SortOrder)
                .ToListAsync(ct);

            // Creation cannot proceed without the SAP user name; a null result throws before the
            // input is built.
            var sapUserName = await assemblyReferenceLookupService.GetUserIdentityCodeAsync(ct)
                ?? throw new InvalidOperationException(
                    "WO-from-calculation: SAP user name could not be resolved.");

            // today and now come from the local clock. The nullable override flags become plain
            // bools, with null counting as false.
            var input = new WorkOrderFromCalculationInput(
                header: calculation,
                structure: structure,
                positionCount: request.Positions,
                today: DateOnly.FromDateTime(DateTime.Today),
                now: DateTime.Now,
                userId: sapUserName,
                uAmount: uAmount,
                qAmount: qAmount,
                ItemSetGlAccountsBy: item.SetGlAccountsBy,
                ItemLineWarehouse: item.Warehouse,
                Project: request.Project,
                IsRelease: request.IsRelease)
            {
                IsGroupCalculationMatch = calculation.IsGroupCalculationMatch,
                GroupUoMOverrides = request.GroupUoMOverrides,
                GroupMissingItemDataByItemCode = request.GroupMissingItemDataByItemCode,
                BookedCapacityType = request.BookedCapacityType,
                BookedStruckingDate = request.BookedStruckingDate,
                BookedQuantity = request.BookedQuantity,
                OperationAbbreviation = request.OperationAbbreviation,
                OverrideResourcesWithoutValuations = request.OverrideResourcesWithoutValuations == true,
                ResourceValuationOverride = request.ResourceValuationOverride == true,
                OverrideMissingApsView = request.OverrideMissingApsView == true,
                ApsViewOverride = request.ApsViewOverride == true,
            };

            return input;
        }
    }
}
