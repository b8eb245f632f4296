/*
 * Computes waste amounts and checks whether a work order position may be deleted, closed or have
 * its quantity changed. It also writes position updates across the position, material and routing
 * tables. Every method here is async over the shared beasContext, and most reads use AsNoTracking.
 * The check methods return dto objects that describe what blocks an action rather than performing
 * it. UpdateAsync is the one writer: it resolves the planned quantity, runs bulk updates inside a
 * transaction with one retry, and then writes a change log, runs dispatch and capacity follow-ups
 * and may publish a status-changed webhook. The remaining helpers fill default and descriptive
 * warehouse fields on a dto.
 */
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
{
    /// <summary>
    /// Returns a waste amount in quantity units, not a percentage. Item-level scrap applies unless
    /// a matching scrap-table row carries a nonzero fixed quantity or percent. In that case the
    /// table row replaces the item scrap.
    /// </summary>
    public async Task<decimal> ComputeEffectiveWasteRatePctAsync(decimal quantity, string itemCode, CancellationToken ct = default)
    {
        // A null code becomes empty after trimming, so null and whitespace-only codes both fail
        // the required check below.
        var code = (itemCode ?? string.Empty).Trim();
        if (code.Length == 0)
        {
            throw new ArgumentException("itemCode is required.");
        }
        if (quantity <= 0)
        {
            throw new ArgumentException("Quantity must be greater than zero.");
        }

        // Scrap is multiplied by 1m so the projection is a nullable decimal, which lets the null
        // fallback below yield 0 when the item has no scrap set.
        var item = await beasContext.Items
            .AsNoTracking()
            .Where(i => i.ItemCode == code)
            .Select(i => new { i.ScrapTableCode, Scrap = i.Scrap * 1m })
            .FirstOrDefaultAsync(ct)
            ?? throw new KeyNotFoundException($"Item '{code}' not found.");

        // Item-level waste: solid percentage
        var wastePct = item.Scrap ?? 0m;
        // Both table-derived values start at zero, so an item without a scrap table, or without a
        // matching row, adds nothing beyond its item-level scrap.
        decimal wasteQty = 0m;
        decimal volumeWastePct = 0m;

        // A blank or whitespace-only table code skips the table lookup entirely.
        var scrapTable = (item.ScrapTableCode ?? string.Empty).Trim();
        if (scrapTable.Length > 0)
        {
            // The lower bound is compared as a double against From, while the upper bound compares
            // the decimal quantity against To. The first row matching both bounds is used.
            var probe = (double)quantity;

            var tableRow = await beasContext.ScrapTableValues
                .AsNoTracking()
                .Where(v => v.ScrapTableCode == scrapTable && v.From <= probe && v.To >= quantity)
                .Select(v => new { v.Quantity, v.Percent })
                .FirstOrDefaultAsync(ct);

            // When no row covers the quantity, the item-level percentage stays in force.
            if (tableRow != null)
            {
                wasteQty = tableRow.Quantity;
                volumeWastePct = tableRow.Percent;
                // Scrap-table percent overrides item-level scrap when applicable
                if (wasteQty > 0 || volumeWastePct > 0)
                {
                    // Item scrap is dropped only when the row contributes something. A row whose
                    // Quantity and Percent are both zero leaves the item scrap in place.
                    wastePct = 0m;
                }
            }
        }

        // Example with quantity 200 and item scrap 5 and no table: 200/100*5 = 10. If a table row
        // has Percent 2 and Quantity 3, item scrap is zeroed and the result is 200/100*2 + 3 = 7.
        var effectiveWastePct = quantity / 100m * wastePct + quantity / 100m * volumeWastePct + wasteQty;
        return effectiveWastePct;
    }

    /// <summary>
    /// Reports what depends on a position before it is deleted. Unlike CanDeleteAsync, it throws
    /// when the position is missing.
    /// </summary>
    public async Task<WorkOrderPositionDeleteCheckDto> CheckDeleteAsync(int docEntry, int lineNumber, CancellationToken ct = default)
    {
        var position = await beasContext.WorkOrderPositions
            .AsNoTracking()
            .FirstOrDefaultAsync(p => p.DocEntry == docEntry && p.LineNumber == lineNumber, ct);
        if (position == null)
        {
            throw new KeyNotFoundException($"Work order position not found for DocEntry {docEntry}, LineNumber {lineNumber}.");
        }

        // Child positions reference their parent through BaseDocEntry/BaseLineNumber. Their doc
        // entries are de-duplicated and sorted, so several child lines in one work order yield one
        // entry.
        var childDocEntries = await beasContext.WorkOrderPositions
            .AsNoTracking()
            .Where(p => p.BaseDocEntry == docEntry && p.BaseLineNumber == lineNumber)
            .Select(p => p.DocEntry)
            .Distinct()
            .OrderBy(e => e)
            .ToListAsync(ct);

        // Skips the second query when there are no children. Otherwise only doc entries that also
        // exist as work order headers are kept, in ascending order.
        var dependentWorkOrders = childDocEntries.Count == 0
            ? new List<int>()
            : await beasContext.WorkOrders
                .AsNoTracking()
                .Where(wo => childDocEntries.Contains(wo.DocEntry))
                .Select(wo => wo.DocEntry)
                .OrderBy(e => e)
                .ToListAsync(ct);

        // Any item document line based on this position sets HasIssuedItemDocumentLine; only
        // existence is checked, not quantity.
        var issuedItemDocumentLine = await beasContext.WorkOrderItems
            .AsNoTracking()
            .AnyAsync(item => item.BaseDocEntry == docEntry && item.BaseLineNumber == lineNumber, ct);

        return new WorkOrderPositionDeleteCheckDto
        {
            HasIssuedItemDocumentLine = issuedItemDocumentLine,
            DependentWorkOrderDocEntries = dependentWorkOrders
        };
    }

    // Moved from WorkOrderPositionsService.Close.cs and WorkOrderPositionsService.cs: other versions of
    // UpdateAsync, CheckQuantityChangeAsync, CalculateCutOffQuantityAsync, CanCloseAsync and CanDeleteAsync
    // built on models this library no longer has.
        /// <summary>
        /// Writes the same item, quantity, group, partner, warehouse and instruction values to the
        /// position and to its material and routing lines, then recomputes the work order status.
        /// All of this runs in one transaction when the provider supports one. Returns the caller's
        /// dto with PlannedQuantity replaced by the policy-resolved value.
        /// </summary>
        public async Task<WorkOrderPositionDto> UpdateAsync(
            int docEntry,
            int lineNumber,
            WorkOrderPositionDto dto,
            string currentUser)
        {
            // Only dto is null-checked; currentUser may be null and is replaced by "workOrders"
            // only for the review mark below.
            if (dto is null) throw new ArgumentNullException(nameof(dto));

            // The policy can replace the requested planned quantity. The returned dto carries this
            // resolved value, and the mapped entities below are built from it.
            dto.PlannedQuantity = await WorkOrderPositionPlanningQuantityPolicy.ResolveForUpdateAsync(
                beasContext, docEntry, lineNumber, dto.PlannedQuantity);

            WorkOrderPositionDB position = MapToPosition(dto);
            // Position and routing share one timestamp, so all rows written by this update carry
            // the same UpDate.
            position.UpDate = DateTime.Now;
            position.UpUser = currentUser;

            WorkOrderRoutingDB routingUpdate = MapToRouting(dto);
            routingUpdate.UpDate = position.UpDate;
            routingUpdate.UpUser = currentUser;

            Microsoft.EntityFrameworkCore.Storage.DatabaseFacade database = beasContext.Database;
            // Transactions are used only for relational providers whose provider name does not
            // contain "InMemory"; any other provider runs the updates without one.
            bool isRelationalProvider = database.IsRelational();
            bool supportsTransactions = isRelationalProvider
                && beasContext.Database.ProviderName?.Contains("InMemory",
                    StringComparison.OrdinalIgnoreCase) != true;
            // The closed state and the work order's overall status are captured before any write.
            // They are compared after the update to decide whether a status-change webhook is
            // published.
            string originalClosedState = await WorkOrderStatusPolicy.GetClosedStateAsync(beasContext);
            WorkOrderDB originalWorkOrder = await beasContext.WorkOrders
                .FirstAsync(w => w.DocEntry == docEntry);
            string originalWorkOrderStatus = WorkOrderStatusPolicy.GetOverallStatus(originalWorkOrder);

            // Performs all writes as set-based ExecuteUpdateAsync statements that bypass the
            // change tracker. Each statement runs immediately, so without a surrounding
            // transaction earlier updates stay applied if a later step throws.
            async Task<(WorkOrderPositionDB Position, string OldStatus,
                int QuantityMutationRows)> ApplyUpdateAsync()
            {
                // Material lines get the same item, quantity, group, partner, warehouse and
                // instruction values as the position, keeping them aligned with the position row.
                int materialRows = await beasContext.WorkOrderMaterials
                    .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                    .ExecuteUpdateAsync(setters => setters
                        .SetProperty(x => x.ItemCode, position.ItemCode)
                        .SetProperty(x => x.PlannedQuantity, position.PlannedQuantity)
                        .SetProperty(x => x.ItmsGrpCod, position.ItmsGrpCod)
                        .SetProperty(x => x.CardCode, position.CardCode)
                        .SetProperty(x => x.WarehouseCode, position.WarehouseCode)
                        .SetProperty(x => x.InstructionKey, position.InstructionKey)
                        .SetProperty(x => x.UpDate, position.UpDate)
                        .SetProperty(x => x.UpUser, position.UpUser));
                int routingRows = await beasContext.WorkOrderRoutings
                    .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                    .ExecuteUpdateAsync(setters => setters
                        .SetProperty(x => x.ItemCode, routingUpdate.ItemCode)
                        .SetProperty(x => x.PlannedQuantity, routingUpdate.PlannedQuantity)
                        .SetProperty(x => x.ItmsGrpCod, routingUpdate.ItmsGrpCod)
                        .SetProperty(x => x.CardCode, routingUpdate.CardCode)
                        .SetProperty(x => x.WarehouseCode, routingUpdate.WarehouseCode)
                        .SetProperty(x => x.InstructionKey, routingUpdate.InstructionKey)
                        .SetProperty(x => x.UpDate, routingUpdate.UpDate)
                        .SetProperty(x => x.UpUser, routingUpdate.UpUser));
                // Only the position row also receives the Closed, ClosedDate and ClosedUser values
                // from the mapped dto.
                int positionRows = await beasContext.WorkOrdersPositions
                    .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                    .ExecuteUpdateAsync(setters => setters
                        .SetProperty(x => x.ItemCode, position.ItemCode)
                        .SetProperty(x => x.PlannedQuantity, position.PlannedQuantity)
                        .SetProperty(x => x.ItmsGrpCod, position.ItmsGrpCod)
                        .SetProperty(x => x.CardCode, position.CardCode)
                        .SetProperty(x => x.WarehouseCode, position.WarehouseCode)
                        .SetProperty(x => x.InstructionKey, position.InstructionKey)
                        .SetProperty(x => x.Closed, position.Closed)
                        .SetProperty(x => x.ClosedDate, position.ClosedDate)
                        .SetProperty(x => x.ClosedUser, position.ClosedUser)
                        .SetProperty(x => x.UpDate, position.UpDate)
                        .SetProperty(x => x.UpUser, position.UpUser));
                // Marks the whole work order as needing progress review, recording the change kind
                // and the user, or "workOrders" when no user name is given.
                int reviewRequiredRows = await WorkOrderProgressReviewPolicy.MarkRequiredForWorkOrderAsync(
                    beasContext,
                    docEntry,
                    ProgressReviewChangeKind.PlanningStructureChanged,
                    string.IsNullOrWhiteSpace(currentUser) ? "workOrders" : currentUser);

                // Each of the four steps must touch at least one row. A missing material or
                // routing line, or zero review rows, aborts the update with an exception, which
                // rolls back the transaction where one is used.
                if (positionRows == 0 ||
                    materialRows == 0 ||
                    routingRows == 0 ||
                    reviewRequiredRows == 0)
                {
                    throw new InvalidOperationException(
                        $"WorkOrderPosition {docEntry}-{lineNumber} or its material/routing line was not found.");
                }

                // Rereads the position untracked so the returned entity reflects the values
                // written by the bulk update.
                WorkOrderPositionDB updatedPosition = await beasContext.WorkOrdersPositions
                    .AsNoTracking()
                    .SingleAsync(row => row.DocEntry == docEntry && row.LineNumber == lineNumber);
                // Recomputes the work order status without auto-closing it when all positions are
                // closed. This status is what the caller compares against the captured closed
                // states.
                string computedStatus = await WorkOrderStatusPolicy.ApplyAsync(
                    beasContext,
                    docEntry,
                    closeWhenAllPositionsClosed: false);
                // The mutation count omits positionRows. It is later added to the dispatch
                // recalculation count to decide whether SaveChangesAsync is needed.
                return (updatedPosition, computedStatus, materialRows + routingRows + reviewRequiredRows);
            }

            async Task<(WorkOrderPositionDB Position, string OldStatus,
                int QuantityMutationRows)> ApplyWithDeadlockRetryAsync()
            {
                // Runs the update at most twice: a DbUpdateException on the first attempt clears
                // tracked entities, waits 100 ms and retries. Any failure on the second attempt,
                // or any other exception type, propagates.
                for (int attempt = 1; ; attempt++)
                {
                    try
                    {
                        return await ApplyUpdateAsync();
                    }
                    catch (DbUpdateException) when (attempt < 2)
                    {
                        beasContext.ChangeTracker.Clear();
                        await Task.Delay(100);
                    }
                }
            }

            WorkOrderPositionDB updatedPosition;
            string oldStatus;
            int quantityMutationRows;

            if (supportsTransactions)
            {
                // The execution strategy wraps the whole transaction block, so a retrying strategy
                // replays begin, updates and commit as one unit. EF Core requires user-started
                // transactions to run this way when retries are enabled.
                Microsoft.EntityFrameworkCore.Storage.IExecutionStrategy strategy =
                    database.CreateExecutionStrategy();
                (updatedPosition, oldStatus, quantityMutationRows) =
                    await strategy.ExecuteAsync(async () =>
                    {
                        await using Microsoft.EntityFrameworkCore.Storage.IDbContextTransaction transaction =
                            await database.BeginTransactionAsync();
                        try
                        {
                            (WorkOrderPositionDB Position, string OldStatus,
                                int QuantityMutationRows) result =
                                    await ApplyWithDeadlockRetryAsync();
                            await transaction.CommitAsync();
                            return result;
                        }
                        catch
                        {
                            // Any exception, including one that outlived the inner retry, rolls
                            // back every bulk update before being rethrown.
                            await transaction.RollbackAsync();
                            throw;
                        }
                    });
            }
            else
            {
                (updatedPosition, oldStatus, quantityMutationRows) =
                    await ApplyWithDeadlockRetryAsync();
            }

            // The change log write happens after commit and is retried once on DbUpdateException
            // with a 100 ms pause. A second failure propagates even though the update itself is
            // already committed.
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    await changeLog.WriteInfoAsync(
                        WorkOrderPositionChangeLog.Updated(docEntry, lineNumber, currentUser, ChangeLogOrigin,
                            openQuantityOnly: false));
                    break;
                }
                catch (DbUpdateException) when (attempt < 2) { await Task.Delay(100); }
            }

            // Compares the new values against the work order header loaded before the update, not
            // against the previous position row. Any difference in quantity, item or warehouse
            // triggers the follow-ups.
            bool quantityChanged = position.PlannedQuantity != originalWorkOrder.PlannedQuantity ||
                position.ItemCode != originalWorkOrder.ItemCode ||
                position.WarehouseCode != originalWorkOrder.Warehouse;
            if (quantityChanged)
            {
                int mutations = quantityMutationRows;
                // Dispatch recalculation adds its own mutation count. SaveChangesAsync runs only
                // when the combined count is above zero.
                mutations += await ProjectDispatchStatusService
                    .RecalculateForWorkOrderAsync(beasContext, docEntry);
                if (mutations > 0)
                {
                    await beasContext.SaveChangesAsync();
                }
                // Quantity follow-ups run only on this changed path. Capacity handling below runs
                // on every update, without replanning.
                await RunQuantityChangeFollowUpsAsync(docEntry, true);
            }
            await ApplyCapacityAfterSaveAsync(
                new PositionCapacityPlanner(beasContext, logger), position, replan: false);

            // The closed state is read again because it may differ from the value captured before
            // the update.
            string currentClosedState = await WorkOrderStatusPolicy
                .GetClosedStateAsync(beasContext);
            // No webhook is sent when the recomputed status equals either the earlier or the
            // current closed state. Otherwise one is published only when the status enum actually
            // changed.
            if (!string.Equals(oldStatus, originalClosedState, StringComparison.Ordinal) &&
                !string.Equals(oldStatus, currentClosedState, StringComparison.Ordinal))
            {
                Models.WorkOrder.Enums.WorkOrderStatus fromStatus =
                    WorkOrderStatusCode.ToEnum(originalWorkOrderStatus);
                Models.WorkOrder.Enums.WorkOrderStatus toStatus =
                    WorkOrderStatusCode.ToEnum(oldStatus);
                if (fromStatus != toStatus)
                {
                    await BeasBusiness.Others.Webhooks.WebhookDomainEvents.PublishWorkOrderStatusChangedAsync(
                        webhookPublisher, docEntry, lineNumber, fromStatus, toStatus, snapshot: null);
                }
            }

            // Returns the caller's dto, whose PlannedQuantity was replaced above, rather than the
            // reread position.
            return dto;
        }

        /// <summary>
        /// Gathers every condition a client should weigh before changing a position's quantity. The
        /// method only reports these conditions and changes nothing; the message text comes from
        /// the review policy.
        /// </summary>
        public async Task<WorkOrderPositionQuantityChangeCheckDto> CheckQuantityChangeAsync(
            int docEntry,
            int lineNumber,
            CancellationToken ct = default)
        {
            // SingleOrDefaultAsync throws if more than one position matches the key, and a missing
            // one ends in KeyNotFoundException.
            WorkOrderPositionDB position = await beasContext.WorkOrdersPositions
                .AsNoTracking()
                .SingleOrDefaultAsync(
                    x => x.DocEntry == docEntry && x.LineNumber == lineNumber,
                    ct);
            if (position is null)
            {
                throw new KeyNotFoundException(
                    $"Work order position {docEntry}-{lineNumber} was not found.");
            }

            string closedState = await WorkOrderStatusPolicy.GetClosedStateAsync(beasContext, ct);
            // The parent header must exist; SingleAsync throws otherwise.
            WorkOrderDB parent = await beasContext.WorkOrders
                .AsNoTracking()
                .SingleAsync(
                    x => x.DocEntry == docEntry,
                    ct);
            bool closedStatus = string.Equals(
                WorkOrderStatusPolicy.GetOverallStatus(parent),
                closedState,
                StringComparison.Ordinal);
            // A closed work order counts as having receipts. Finished or scrap quantities above
            // zero also count, and only if none apply is the database asked for a work-receipt
            // confirmation on this line.
            bool hasReceipts = closedStatus ||
                (position.FinishedQuantity ?? 0m) > 0m ||
                (position.ScrapQuantity ?? 0m) > 0m ||
                await beasContext.ProductionConfirmations
                    .AsNoTracking()
                    .AnyAsync(
                        x => x.WorkOrderDocEntry == docEntry &&
                            x.WorkOrderLineNumber == lineNumber &&
                            x.IsWorkReceipt,
                        ct);
            WorkOrderDB workOrder = await beasContext.WorkOrders
                .AsNoTracking()
                .FirstAsync(w => w.DocEntry == docEntry, ct);
            // A project counts as linked only when its link type, doc entry and line number all
            // point at this position.
            bool linkedToProject = await beasContext.Projects
                .AsNoTracking()
                .AnyAsync(p => p.LinkType == ReservationWorkOrderBaseType &&
                    p.LinkDocEntry == docEntry &&
                    p.LinkLineNum == lineNumber, ct);
            bool hasOpenSubAssemblies = await WorkOrderStructureGuards
                .HasOpenChildrenAsync(beasContext, docEntry, lineNumber, ct);
            bool hasOpenMaterialReservations = await HasOpenMaterialReservationsAsync(
                docEntry,
                lineNumber,
                ct);

            return new WorkOrderPositionQuantityChangeCheckDto
            {
                DocEntry = docEntry,
                LineNumber = lineNumber,
                CurrentQuantity = position.PlannedQuantity,
                HasReceipts = hasReceipts,
                LinkedToProject = linkedToProject,
                HasOpenSubAssemblies = hasOpenSubAssemblies,
                HasOpenMaterialReservations = hasOpenMaterialReservations,
                PlanningTimingPending = position.PlanningTimingMayBeStale == true,
                SchedulingSettings = WorkOrderSchedulingSettings.FromWorkOrder(workOrder),
                Message = WorkOrderQuantityChangeReviewPolicy.CreateMessage(
                    hasReceipts: hasReceipts,
                    linkedToProject: linkedToProject,
                    hasOpenSubAssemblies: hasOpenSubAssemblies,
                    hasOpenMaterialReservations: hasOpenMaterialReservations,
                    planningTimingPending: position.PlanningTimingMayBeStale == true),
            };
        }

        /// <summary>
        /// Returns true at the first open reservation found, checking the general reservation table
        /// first and then serial and batch reservations per material line.
        /// </summary>
        private async Task<bool> HasOpenMaterialReservationsAsync(
            int docEntry,
            int lineNumber,
            CancellationToken ct)
        {
            const string WorkOrderLinkType = "wo";
            const string MaterialReservation = "M";
            const string ActiveStatus = "A";

            // Matches active material reservations whose link points at this work order line.
            if (await beasContext.Reservations.AsNoTracking().AnyAsync(x =>
                x.ReservationType == MaterialReservation &&
                x.Status == ActiveStatus &&
                x.LinkType == WorkOrderLinkType &&
                x.LinkDocEntry == docEntry &&
                x.LinkLineNum == lineNumber,
                ct))
            {
                return true;
            }

            string orderNumber = $"{docEntry}-{lineNumber}";
            // Distinct item and warehouse pairs avoid repeating the same reservation lookups when
            // several material lines share an item and warehouse.
            var lineKeys = await beasContext.WorkOrderMaterials
                .AsNoTracking()
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                .Select(x => new { x.ItemCode, x.WarehouseCode })
                .Distinct()
                .ToListAsync(ct);

            foreach (var lineKey in lineKeys)
            {
                // A serial or batch reservation counts as open when flagged "Y" or when it still
                // holds a positive reserved quantity.
                if (await beasContext.SerialNumberItemsReservation.AsNoTracking().AnyAsync(x =>
                    x.OrderNumber == orderNumber &&
                    x.ItemCode == lineKey.ItemCode &&
                    x.Warehouse == lineKey.WarehouseCode &&
                    (x._RESERVED == "Y" || x.ReservedQuantity > 0m),
                    ct))
                {
                    return true;
                }

                if (await beasContext.BatchNumberItemsReservation.AsNoTracking().AnyAsync(x =>
                    x.OrderNumber == orderNumber &&
                    x.ItemCode == lineKey.ItemCode &&
                    x.Warehouse == lineKey.WarehouseCode &&
                    (x._RESERVED == "Y" || x.ReservedQuantity > 0m),
                    ct))
                {
                    return true;
                }
            }

            // Reached only when no material lines exist or none of their item and warehouse pairs
            // has a reservation.
            return false;
        }

        /// <summary>
        /// Rejects null, empty or whitespace codes; the code is not trimmed before the lookup.
        /// </summary>
        public async Task<decimal> CalculateCutOffQuantityAsync(
            string itemCode,
            decimal quantity,
            CancellationToken ct = default)
        {
            if (string.IsNullOrWhiteSpace(itemCode))
            {
                throw new ArgumentException(
                    "Item code is required.",
                    nameof(itemCode));
            }

            // An unknown item and an item without a cut-off percentage both fall back to 100.
            // SingleOrDefaultAsync throws if the code matches more than one item.
            decimal cutOffPercentage = await beasContext.Items
                .AsNoTracking()
                .Where(x => x.ItemCode == itemCode)
                .Select(x => x.ProductionCutOffPercentage)
                .SingleOrDefaultAsync(ct) ?? 100m;

            return ProductionCutOffPolicy.ApplyToRequired(quantity, cutOffPercentage);
        }

        /// <summary>
        /// Reports whether a position can be closed given its open sub-assemblies and the work
        /// order's sub-assembly closing setting.
        /// </summary>
        public async Task<WorkOrderPositionCloseCheckDto> CanCloseAsync(
            int docEntry,
            int lineNumber,
            CancellationToken ct = default)
        {
            WorkOrderPositionDB position =
                await EnsureExistsAsync(docEntry, lineNumber);
            WorkOrderDB workOrder =
                (await ReloadStructureWorkOrderAsync(docEntry))!;
            // The header's ClosingSubAssemblies value is translated into a behaviour name. Only
            // the value "Block" can prevent closing.
            string subAssemblySetting = workOrder.ClosingSubAssemblies;
            string behaviour = SubAssemblyBehaviourOf(subAssemblySetting);

            // An already closed position skips the sub-assembly lookup, so it reports no open
            // sub-assemblies and can always be closed.
            List<int> openSubAssemblies = position.Closed
                ? []
                : await CollectOpenSubAssembliesAsync(docEntry, lineNumber, ct);
            // Lists, sorted and de-duplicated, the open sub-assembly lines that already have TIME
            // confirmations. The lookup is skipped when there are none.
            List<int> subAssembliesWithTimeReceipts = openSubAssemblies.Count == 0
                ? []
                : await beasContext.ProductionConfirmations
                    .AsNoTracking()
                    .Where(confirmation =>
                        confirmation.WorkOrderDocEntry == docEntry &&
                        confirmation.OperationType == "TIME" &&
                        confirmation.WorkOrderLineNumber != null &&
                        openSubAssemblies.Contains(confirmation.WorkOrderLineNumber.Value))
                    .Select(confirmation => confirmation.WorkOrderLineNumber!.Value)
                    .Distinct()
                    .OrderBy(value => value)
                    .ToListAsync(ct);

            bool hasOpenSubAssemblies = openSubAssemblies.Count > 0;
            // Closing is refused only when open sub-assemblies exist and the behaviour is "Block";
            // any other behaviour lets it proceed.
            bool canClose = !hasOpenSubAssemblies ||
                behaviour != "Block";
            string reason = null;

            if (!canClose)
            {
                // The reason key is singular for exactly one blocking sub-assembly and plural for
                // two or more.
                reason = openSubAssemblies.Count == 1
                    ? "WORK_ORDERS.CLOSE_BLOCKED_BY_SUB_ASSEMBLY"
                    : "WORK_ORDERS.CLOSE_BLOCKED_BY_SUB_ASSEMBLIES";
            }

            return new WorkOrderPositionCloseCheckDto
            {
                CanClose = canClose,
                ReasonKey = reason,
                SubAssemblyBehaviour = behaviour,
                OpenSubAssemblies = openSubAssemblies,
                SubAssembliesWithTimeReceipts = subAssembliesWithTimeReceipts,
            };
        }

        /// <summary>
        /// Returns a result with Exists false instead of throwing when the position is missing.
        /// </summary>
        public async Task<WorkOrderPositionDeleteCheckDto> CanDeleteAsync(
            int docEntry, int lineNumber, CancellationToken ct = default)
        {
            var position = await beasContext.WorkOrdersPositions
                .AsNoTracking()
                .FirstOrDefaultAsync(p => p.DocEntry == docEntry && p.LineNumber == lineNumber, ct);
            if (position is null) return new WorkOrderPositionDeleteCheckDto { Exists = false };

            // The returned line numbers scope every blocker query below, so a dependency on any of
            // them blocks the delete.
            var affected = await CollectPositionAndSubassembliesAsync(docEntry, lineNumber, ct);

            // Assembly chain is deleted wholesale, so blockers anywhere in it count.
            var project = await beasContext.Project
                .AsNoTracking()
                .Where(p => p.DocEntry == docEntry && p.PositionLineNumber != null && affected.Contains(p.PositionLineNumber.Value))
                .Select(p => new { p.Code, p.Name })
                .FirstOrDefaultAsync(ct);

            // The fourteen flags are read by index when filling the result, so inserting or
            // reordering a query here shifts every mapping below. The awaits run one after another
            // on the shared context.
            var children = new[]
            {
                await beasContext.WorkOrderRoutingOperations.AsNoTracking().AnyAsync(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber), ct),
                await beasContext.WorkOrderRoutingMaterials.AsNoTracking().AnyAsync(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber), ct),
                await beasContext.WorkOrderRoutingTools.AsNoTracking().AnyAsync(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber), ct),
                await beasContext.WorkOrderMaterials.AsNoTracking().AnyAsync(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber), ct),
                await beasContext.ResourceAllocations.AsNoTracking().AnyAsync(x => x.DocumentId == docEntry && x.DocumentPositionId != null && affected.Contains(x.DocumentPositionId.Value), ct),
                await beasContext.WorkOrderPools.AsNoTracking().AnyAsync(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber), ct),
                await beasContext.WorkOrderPositionParameters.AsNoTracking().AnyAsync(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber), ct),
                await beasContext.WorkOrderCalculationSchemas.AsNoTracking().AnyAsync(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber), ct),
                await beasContext.WorkOrderAllocations.AsNoTracking().AnyAsync(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber), ct),
                // Children whose presence Legacy ProductionEngine.CanDelete also refuses.
                await beasContext.WorkOrderPositionJournals.AsNoTracking().AnyAsync(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber), ct),
                await beasContext.WorkOrderConfigVarEntries.AsNoTracking().AnyAsync(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber), ct),
                await beasContext.WorkOrderPositionReservations.AsNoTracking().AnyAsync(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber), ct),
                await beasContext.WorkOrderPlannings.AsNoTracking().AnyAsync(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber), ct),
                await beasContext.WorkOrderPlanningLinks.AsNoTracking().AnyAsync(x => x.DocEntry == docEntry && affected.Contains(x.LineNumber), ct),
            };

            var result = new WorkOrderPositionDeleteCheckDto
            {
                Exists = true,
                AffectedLineNumbers = affected,
                ProjectNameFallbackUsed = project is not null && string.IsNullOrEmpty(project.Name),
                ProjectCode = project?.Code,
                RoutingOperations = children[0],
                RoutingMaterials = children[1],
                RoutingTools = children[2],
                RequiredMaterials = children[3],
                ResourceAllocations = children[4],
                Pool = children[5],
                PositionParameters = children[6],
                CalculationSchemas = children[7],
                Allocations = children[8],
                PositionJournals = children[9],
                ConfigVarEntries = children[10],
                PositionReservations = children[11],
                Plannings = children[12],
                PlanningLinks = children[13],
            };

            // Blockers are checked in a fixed order and only the first match is reported. A
            // project link wins over approval, approval over finished status 3 or 4, and that over
            // a disallowed modification flag. Child usage is checked last.
            if (!string.IsNullOrEmpty(project?.Code))       return Blocked(result, WorkOrderPositionDeleteBlocker.LinkedToProject);
            if (position.Confirmed == 1)                    return Blocked(result, WorkOrderPositionDeleteBlocker.Approved);
            if (position.StatusId is 3 or 4)                return Blocked(result, WorkOrderPositionDeleteBlocker.Finished);
            if (position.CanModifyWo == 0)                  return Blocked(result, WorkOrderPositionDeleteBlocker.ChangesNotAllowed);
            if (result.HasBlockingUsage)                    return Blocked(result, WorkOrderPositionDeleteBlocker.ChildObjectsInUse);

            // Reached only when none of the five blocker checks matched.
            result.CanDelete = true;
            return result;
        }

    // Moved from WorkOrderPositionsService.BinsJournalAndDefaults.cs: other versions of GetCreateDefaultsAsync and the
    // warehouse helpers, built on fields the models no longer have.
    /// <summary>
    /// Add-form start values for an operation that already exists - resource, planned
    /// quantity and remark carry over.
    /// </summary>
    public async Task<WorkOrderPositionDto> GetCreateDefaultsAsync(
        int docEntry, CancellationToken ct = default)
    {
        // Takes the most recently created position of the work order as the template. For a work
        // order without positions, WorkCenter becomes an empty string and quantity and remark stay
        // null.
        var row = await beasContext.WorkOrderPositions
            .AsNoTracking()
            .Where(p => p.DocEntry == docEntry)
            .OrderByDescending(p => p.CreatedAt)
            .Select(p => new { p.WorkCenter, p.QuantityPlanned, p.Remark })
            .FirstOrDefaultAsync(ct);

        var dto = new WorkOrderPositionDto
        {
            DocEntry        = docEntry,
            WorkCenter      = row?.WorkCenter ?? "",
            QuantityPlanned = row?.QuantityPlanned,
            Remark          = row?.Remark,
        };

        // Item-level defaults are applied on top of the carried-over values before returning.
        return await ApplyItemDefaultsAsync(dto, ct);
    }

    /// <summary>
    /// The item's fusion category picks its default warehouse; the current warehouse stays
    /// when none is found.
    /// </summary>
    private async Task<string> ResolveDefaultWarehouseAsync(
        string itemCode, string currentWarehouse, string customer, string project, CancellationToken ct)
    {
        // Resolves the item's group in a subquery and reads the group's fusion category code. An
        // unknown item or a group without a category yields null.
        var fusionCategory = await beasContext.ItemGroups.AsNoTracking()
            .Where(g => g.GroupCode == (
                from i in beasContext.Items.AsNoTracking()
                where i.ItemCode == itemCode
                select i.ItemGroup).FirstOrDefault())
            .Select(g => g.FusionCategory!.WcatCode)
            .FirstOrDefaultAsync(ct);
        if (fusionCategory == null)
            return currentWarehouse;

        // Only four category codes map to a warehouse lookup; any other code yields null and keeps
        // the current warehouse.
        var warehouse = fusionCategory switch
        {
            FusionIntegrationConsts.CatIDRof => await WorkOrderQcInspectionPlan.RoffnGetDefaultWarehouseAsync(beasContext, customer, project, ct),
            FusionIntegrationConsts.CatIDBuc => await WorkOrderQcInspectionPlan.BugeaGetDefaultWarehouseAsync(beasContext, customer, project, ct),
            FusionIntegrationConsts.CatIDAlG => await WorkOrderQcInspectionPlan.BugagGetDefaultWarehouseAsync(beasContext, customer, project, ct),
            FusionIntegrationConsts.CatIDFox => await WorkOrderQcInspectionPlan.FoxunGetDefaultWarehouseAsync(beasContext, customer, project, ct),
            _                                      => null
        };
        // A null or empty result from a lookup also keeps the current warehouse.
        return !string.IsNullOrEmpty(warehouse) ? warehouse : currentWarehouse;
    }

    private async Task ApplyWarehouseChangeAsync(WorkOrderPositionDto dto, CancellationToken ct)
    {
        // The warehouse code is trimmed, so a whitespace-only code is treated as empty.
        var warehouse = (dto.WarehouseCode ?? "").Trim();

        if (warehouse == "")
        {
            // An empty code clears all three warehouse description fields.
            dto.WarehouseName = null;
            dto.WarehouseDefaultStatus = null;
            dto.WarehouseDefaultStatusDescription = null;
        }
        else if (await beasContext.Warehouses.AsNoTracking()
                     .FirstOrDefaultAsync(w => w.WhsCode == warehouse, ct) is {} found)
        {
            dto.WarehouseName = found.WhsName;
            dto.WarehouseDefaultStatus = found.DefaultStatus;
            // The description comes from the station whose Name equals the warehouse default
            // status; null when no such station exists.
            dto.WarehouseDefaultStatusDescription = await beasContext.Stations.AsNoTracking()
                .Where(s => s.Name == found.DefaultStatus)
                .Select(s => s.Description)
                .FirstOrDefaultAsync(ct);
        }
    }

}
