using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using BeasBusiness.Data;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Others.Webhooks;
using BeasBusiness.Others.WorkOrders;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrderPositionsService
        : IWorkOrderPositionsRepository
    {
        /// <summary>
        /// Marks the check result as blocked and picks the message key for the blocker. None clears
        /// the key, and any blocker not listed falls back to the generic "in use" key.
        /// </summary>
        private static WorkOrderPositionDeleteCheckDto Blocked(WorkOrderPositionDeleteCheckDto result,
            WorkOrderPositionDeleteBlocker blocker)
        {
            result.CanDelete = false;
            result.Blocker = blocker;
            result.ReasonKey = blocker switch
            {
                WorkOrderPositionDeleteBlocker.LinkedToProject => "WORK_ORDER_POSITIONS.DELETE_BLOCKED_LINKED_TO_PROJECT",
                WorkOrderPositionDeleteBlocker.ChangesNotAllowed => "WORK_ORDER_POSITIONS.DELETE_BLOCKED_CHANGES_NOT_ALLOWED",
                WorkOrderPositionDeleteBlocker.None => null,
                _ => "WORK_ORDER_POSITIONS.DELETE_BLOCKED_IN_USE",
            };
            return result;
        }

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
            if (dto is null) throw new ArgumentNullException(nameof(dto));

            // The planning policy may override the requested quantity. Every later write and
            // comparison uses the resolved value, not the raw input.
            dto.PlannedQuantity = await WorkOrderPositionPlanningQuantityPolicy.ResolveForUpdateAsync(
                beasContext, docEntry, lineNumber, dto.PlannedQuantity);

            WorkOrderPositionDB position = MapToPosition(dto);
            position.UpDate = DateTime.Now;
            position.UpUser = currentUser;

            WorkOrderRoutingDB routingUpdate = MapToRouting(dto);
            // Routing and position share one timestamp, so both rows carry the same UpDate.
            routingUpdate.UpDate = position.UpDate;
            routingUpdate.UpUser = currentUser;

            Microsoft.EntityFrameworkCore.Storage.DatabaseFacade database = beasContext.Database;
            bool isRelationalProvider = database.IsRelational();
            // The InMemory provider reports itself as non-relational or cannot open transactions.
            // In that case the update runs without a transaction.
            bool supportsTransactions = isRelationalProvider
                && beasContext.Database.ProviderName?.Contains("InMemory",
                    StringComparison.OrdinalIgnoreCase) != true;
            // The closed state and the header status are captured before any write. The webhook
            // check at the end compares them with the values after the update.
            string originalClosedState = await WorkOrderStatusPolicy.GetClosedStateAsync(beasContext);
            WorkOrderDB originalWorkOrder = await beasContext.WorkOrders
                .FirstAsync(w => w.DocEntry == docEntry);
            string originalWorkOrderStatus = WorkOrderStatusPolicy.GetOverallStatus(originalWorkOrder);

            async Task<(WorkOrderPositionDB Position, string OldStatus,
                int QuantityMutationRows)> ApplyUpdateAsync()
            {
                // These are set-based updates that bypass the change tracker. Their row counts are
                // the only proof that the material, routing and position rows exist.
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
                // Flags the whole work order for progress review. A blank user is recorded as
                // "workOrders".
                int reviewRequiredRows = await WorkOrderProgressReviewPolicy.MarkRequiredForWorkOrderAsync(
                    beasContext,
                    docEntry,
                    ProgressReviewChangeKind.PlanningStructureChanged,
                    string.IsNullOrWhiteSpace(currentUser) ? "workOrders" : currentUser);

                // A zero count from any of the four updates means a missing row. Throwing here
                // rolls back the transaction, so a partial update is never committed when
                // transactions are supported.
                if (positionRows == 0 ||
                    materialRows == 0 ||
                    routingRows == 0 ||
                    reviewRequiredRows == 0)
                {
                    throw new InvalidOperationException(
                        $"WorkOrderPosition {docEntry}-{lineNumber} or its material/routing line was not found.");
                }

                // Read without tracking so the result reflects the database rows just changed by
                // ExecuteUpdate rather than any stale tracked entity.
                WorkOrderPositionDB updatedPosition = await beasContext.WorkOrdersPositions
                    .AsNoTracking()
                    .SingleAsync(row => row.DocEntry == docEntry && row.LineNumber == lineNumber);
                // The value named OldStatus in the tuple is the status computed after this update.
                // Closing the work order is not triggered here, even if all positions are closed.
                string computedStatus = await WorkOrderStatusPolicy.ApplyAsync(
                    beasContext,
                    docEntry,
                    closeWhenAllPositionsClosed: false);
                // The returned count excludes positionRows. It is later summed with dispatch
                // mutations to decide whether SaveChanges is needed.
                return (updatedPosition, computedStatus, materialRows + routingRows + reviewRequiredRows);
            }

            async Task<(WorkOrderPositionDB Position, string OldStatus,
                int QuantityMutationRows)> ApplyWithDeadlockRetryAsync()
            {
                // At most two attempts: the first DbUpdateException is retried once after clearing
                // tracked entities and waiting 100 ms. The second attempt's exception propagates.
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
                // The execution strategy may replay the whole delegate. The transaction is
                // therefore opened inside it, so each replay starts a fresh transaction.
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
                            // Rolls back before rethrowing, so the execution strategy or caller
                            // sees the original exception.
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

            // The change log write also gets one retry on DbUpdateException. It runs after the
            // commit, so a failure here does not undo the update.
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

            // The comparison is against the work order header captured before the update, not the
            // position's previous values. For example, planned 10 on the header and 12 resolved
            // for the position counts as a change.
            bool quantityChanged = position.PlannedQuantity != originalWorkOrder.PlannedQuantity ||
                position.ItemCode != originalWorkOrder.ItemCode ||
                position.WarehouseCode != originalWorkOrder.Warehouse;
            if (quantityChanged)
            {
                int mutations = quantityMutationRows;
                mutations += await ProjectDispatchStatusService
                    .RecalculateForWorkOrderAsync(beasContext, docEntry);
                // SaveChanges runs only when some rows were touched. Quantity rows from the update
                // always contribute, so it normally runs.
                if (mutations > 0)
                {
                    await beasContext.SaveChangesAsync();
                }
                await RunQuantityChangeFollowUpsAsync(docEntry, true);
            }
            // Runs whether or not the quantity changed. Errors are logged inside and never fail
            // the update.
            await ApplyCapacityAfterSaveAsync(
                new PositionCapacityPlanner(beasContext, logger), position, replan: false);

            string currentClosedState = await WorkOrderStatusPolicy
                .GetClosedStateAsync(beasContext);
            // A webhook is sent only when the new status is closed under neither the original nor
            // the current closed-state value. It is also skipped when both statuses map to the
            // same enum.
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

            return dto;
        }

        /// <summary>
        /// Capacity planning runs after the commit. Any failure other than cancellation is logged
        /// and swallowed, so the saved position stays as written.
        /// </summary>
        private async Task ApplyCapacityAfterSaveAsync(
            PositionCapacityPlanner planner,
            WorkOrderPositionDB position,
            bool replan = false)
        {
            try
            {
                PositionCapacityOutcome outcome = await planner.ApplyAsync(
                    position.DocEntry,
                    position.LineNumber,
                    replan: replan);
                // When the planner planned or refused, it may have changed the row. The entity is
                // re-attached and reloaded so callers see database values.
                if (outcome.Planned || outcome.Refusal != PositionCapacityRefusalReason.None)
                {
                    beasContext.Entry(position).State = EntityState.Detached;
                    beasContext.Attach(position);
                    await beasContext.Entry(position).ReloadAsync();
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                logger.LogError(ex,
                    "Capacity planning after saving work order position {DocEntry}/{LineNumber} failed.",
                    position.DocEntry,
                    position.LineNumber);
            }
        }

        /// <summary>
        /// Refreshes assembly totals, then queues the serial-number reservation follow-up for the
        /// work order with line 0 under the shared budget.
        /// </summary>
        private async Task RunQuantityChangeFollowUpsAsync(int docEntry, bool quantityChanged)
        {
            if (!quantityChanged)
            {
                return;
            }

            await new AssemblyQuantityRefresher(beasContext)
                .RecalculateTotalsAfterCommitAsync(docEntry, logger);
            await followUps.RunAsync(
                [$"/odata4/v1/WorkorderPos/SerialNumberReservation({docEntry},0)"],
                QuantityFollowUpBudget,
                "Quantity-change follow-up");
        }

        /// <summary>
        /// Gathers the facts a client needs before changing a position's quantity. Nothing is
        /// written. Throws KeyNotFoundException when the position does not exist.
        /// </summary>
        public async Task<WorkOrderPositionQuantityChangeCheckDto> CheckQuantityChangeAsync(
            int docEntry,
            int lineNumber,
            CancellationToken ct = default)
        {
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
            WorkOrderDB parent = await beasContext.WorkOrders
                .AsNoTracking()
                .SingleAsync(
                    x => x.DocEntry == docEntry,
                    ct);
            bool closedStatus = string.Equals(
                WorkOrderStatusPolicy.GetOverallStatus(parent),
                closedState,
                StringComparison.Ordinal);
            // A closed work order counts as having receipts. Finished or scrap quantity
            // short-circuits before the confirmation query runs, and null quantities count as
            // zero.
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
            // The same link type constant is used for project links and for reservation links to
            // work orders.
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
        /// True when an active material reservation links to the position, or when any serial or
        /// batch reservation exists for one of its material item/warehouse pairs.
        /// </summary>
        private async Task<bool> HasOpenMaterialReservationsAsync(
            int docEntry,
            int lineNumber,
            CancellationToken ct)
        {
            const string WorkOrderLinkType = "wo";
            const string MaterialReservation = "M";
            const string ActiveStatus = "A";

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

            // Serial and batch reservations refer to the position by a text key. For example,
            // docEntry 120 and line 3 give "120-3".
            string orderNumber = $"{docEntry}-{lineNumber}";
            // Distinct item/warehouse pairs, so each pair is queried once. No material lines means
            // no serial or batch check, and the result is false.
            var lineKeys = await beasContext.WorkOrderMaterials
                .AsNoTracking()
                .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                .Select(x => new { x.ItemCode, x.WarehouseCode })
                .Distinct()
                .ToListAsync(ct);

            foreach (var lineKey in lineKeys)
            {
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

            return false;
        }

        /// <summary>
        /// Applies the item's production cut-off percentage to a quantity. An unknown item or an
        /// item with no percentage uses 100.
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

            decimal cutOffPercentage = await beasContext.Items
                .AsNoTracking()
                .Where(x => x.ItemCode == itemCode)
                .Select(x => x.ProductionCutOffPercentage)
                .SingleOrDefaultAsync(ct) ?? 100m;

            return ProductionCutOffPolicy.ApplyToRequired(quantity, cutOffPercentage);
        }

        /// <summary>
        /// Reports whether the position may be closed given its open descendant positions and the
        /// work order's sub-assembly setting. Nothing is written.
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
            string subAssemblySetting = workOrder.ClosingSubAssemblies;
            string behaviour = SubAssemblyBehaviourOf(subAssemblySetting);

            // A position that is already closed reports no open sub-assemblies, so it is never
            // blocked.
            List<int> openSubAssemblies = position.Closed
                ? []
                : await CollectOpenSubAssembliesAsync(docEntry, lineNumber, ct);
            // Lists open sub-assemblies with TIME confirmations. These are the ones CloseAsync
            // leaves open when closing sub-assemblies.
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
            // Only the "Block" behaviour prevents closing. "Warn" and "OfferToClose" allow it
            // while children are open.
            bool canClose = !hasOpenSubAssemblies ||
                behaviour != "Block";
            string reason = null;

            if (!canClose)
            {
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
        /// "1" maps to Block and "3" to OfferToClose. Null, blank or any other value maps to Warn.
        /// Surrounding whitespace is ignored.
        /// </summary>
        private static string SubAssemblyBehaviourOf(string setting) =>
            (setting ?? string.Empty).Trim() switch
            {
                "1" => "Block",
                "3" => "OfferToClose",
                _ => "Warn",
            };

        /// <summary>
        /// Walks every descendant of the position breadth-first and returns the open ones in visit
        /// order. Closed children are still traversed, so open grandchildren below a closed child
        /// are found.
        /// </summary>
        private async Task<List<int>> CollectOpenSubAssembliesAsync(
            int docEntry,
            int lineNumber,
            CancellationToken ct)
        {
            List<(int LineNumber, int? ParentLineNumber, bool Closed)> positions =
                await beasContext.WorkOrdersPositions
                    .AsNoTracking()
                    .Where(position => position.DocEntry == docEntry)
                    .Select(position => new ValueTuple<int, int?, bool>(
                        position.LineNumber,
                        position.ParentLineNumber,
                        position.Closed))
                    .ToListAsync(ct);

            // Children are sorted by line number, so the result order is stable for equal depth.
            Dictionary<int, List<(int LineNumber, bool Closed)>> childrenByParent = positions
                .Where(position => position.ParentLineNumber != null)
                .GroupBy(position => position.ParentLineNumber!.Value)
                .ToDictionary(
                    group => group.Key,
                    group => group
                        .Select(position => (position.LineNumber, position.Closed))
                        .OrderBy(position => position.LineNumber)
                        .ToList());

            List<int> openSubAssemblies = [];
            // The start line is pre-marked as visited. The visited set stops cycles or repeated
            // parent links in the data from looping or producing duplicates.
            HashSet<int> visited = [lineNumber];
            Queue<int> pending = new([lineNumber]);
            while (pending.Count > 0)
            {
                int pendingLineNumber = pending.Dequeue();
                if (!childrenByParent.TryGetValue(pendingLineNumber, out List<(int LineNumber, bool Closed)> children))
                {
                    continue;
                }

                foreach ((int childLineNumber, bool isClosed) in children)
                {
                    if (!visited.Add(childLineNumber))
                    {
                        continue;
                    }

                    if (!isClosed)
                    {
                        openSubAssemblies.Add(childLineNumber);
                    }

                    pending.Enqueue(childLineNumber);
                }
            }

            return openSubAssemblies;
        }

        /// <summary>
        /// Closes the position and, when asked and the behaviour is OfferToClose, also closes its
        /// open sub-assemblies first. Calling it on an already closed position returns the position
        /// unchanged.
        /// </summary>
        public async Task<WorkOrderPositionDto> CloseAsync(
            int docEntry,
            int lineNumber,
            string currentUser,
            bool closeSubAssemblies = false,
            CancellationToken ct = default)
        {
            await EnsureExistsAsync(docEntry, lineNumber);
            if (await beasContext.WorkOrdersPositions
                    .AsNoTracking()
                    .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                    .Select(x => x.Closed)
                    .FirstAsync(ct))
            {
                return await ReadPositionAsync(docEntry, lineNumber);
            }
            // Must pass before anything is closed. It can stop the close when work-in-progress
            // posting is still required.
            await WorkOrderCloseWipPosting.EnsureNotRequiredAsync(beasContext, docEntry, ct);

            WorkOrderPositionCloseCheckDto check = await CanCloseAsync(
                docEntry,
                lineNumber,
                ct);
            if (!check.CanClose)
            {
                throw new InvalidOperationException(
                    check.ReasonKey ??
                    $"WorkOrderPosition {docEntry}-{lineNumber} cannot be closed while sub-assemblies are open.");
            }

            if (closeSubAssemblies &&
                check.SubAssemblyBehaviour == "OfferToClose")
            {
                // The breadth-first list is reversed, so deeper sub-assemblies close before their
                // parents. Sub-assemblies with time receipts stay open.
                foreach (int subAssemblyLineNumber in check.OpenSubAssemblies
                    .AsEnumerable()
                    .Reverse())
                {
                    if (check.SubAssembliesWithTimeReceipts.Contains(subAssemblyLineNumber))
                    {
                        continue;
                    }

                    await WriteCloseAsync(
                        docEntry,
                        subAssemblyLineNumber,
                        currentUser,
                        ct);
                }
            }

            // The requested position is closed last, after its sub-assemblies.
            return await WriteCloseAsync(docEntry, lineNumber, currentUser, ct);
        }

        /// <summary>
        /// Closes one position with its material and routing lines, converts its "P" reservations
        /// to "A", logs the change, and may close the work order. A transaction is used on
        /// relational providers.
        /// </summary>
        private async Task<WorkOrderPositionDto> WriteCloseAsync(
            int docEntry,
            int lineNumber,
            string currentUser,
            CancellationToken ct)
        {
            // Re-checked here because the sub-assembly loop can close a line that was already
            // closed in the meantime. A repeat call returns the current row without writing.
            if (await beasContext.WorkOrdersPositions
                    .AsNoTracking()
                    .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                    .Select(x => x.Closed)
                    .FirstAsync(ct))
            {
                return await ReadPositionAsync(docEntry, lineNumber);
            }

            Microsoft.EntityFrameworkCore.Storage.IDbContextTransaction tx =
                beasContext.Database.IsRelational()
                    ? await beasContext.Database.BeginTransactionAsync(ct)
                    : null;
            try
            {
                // One timestamp is used for the position's ClosedDate and for closing the work
                // order.
                var now = DateTime.Now;
                await beasContext.WorkOrdersPositions
                    .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                    .ExecuteUpdateAsync(s => s
                        .SetProperty(x => x.Closed, true)
                        .SetProperty(x => x.ClosedDate, now)
                        .SetProperty(x => x.ClosedUser, currentUser),
                        ct);
                await beasContext.WorkOrderMaterials
                    .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                    .ExecuteUpdateAsync(s => s.SetProperty(x => x.Closed, true), ct);
                await beasContext.WorkOrderRoutings
                    .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                    .ExecuteUpdateAsync(s => s.SetProperty(x => x.Closed, true), ct);
                await beasContext.Reservations
                    .Where(x => x.ReservationType == "P" &&
                        x.LinkType == ReservationWorkOrderBaseType &&
                        x.LinkDocEntry == docEntry &&
                        x.LinkLineNum == lineNumber)
                    .ExecuteUpdateAsync(s => s.SetProperty(
                        x => x.ReservationType,
                        "A"),
                        ct);
                await changeLog.WriteInfoAsync(
                    WorkOrderPositionChangeLog
                        .Closed(docEntry, lineNumber, currentUser, ChangeLogOrigin),
                    ct);
                bool workOrderClosed = await CloseWorkOrderWithItsLastPositionAsync(
                    docEntry,
                    now,
                    ct);
                // Without a transaction (non-relational provider), every statement above is
                // already applied as it runs.
                if (tx is not null)
                {
                    await tx.CommitAsync(ct);
                }

                // The webhook is published only after the commit, so receivers never see a close
                // that was rolled back.
                if (workOrderClosed)
                {
                    await WebhookDomainEvents.PublishWorkOrderEventAsync(
                        webhookPublisher,
                        "workorders.closed",
                        docEntry);
                }
                return await ReadPositionAsync(docEntry, lineNumber);
            }
            finally
            {
                // Disposing an uncommitted transaction rolls it back, which happens when any step
                // above throws.
                if (tx is not null)
                {
                    await tx.DisposeAsync();
                }
            }
        }
        /// <summary>
        /// Open line numbers of the work order in ascending order. An empty list means no open
        /// positions remain.
        /// </summary>
        private async Task<List<int>> OpenLineNumbersAsync(
            int docEntry,
            CancellationToken ct = default)
        {
            List<int> lineNumbers = await beasContext.WorkOrdersPositions
                .AsNoTracking()
                .Where(p => p.DocEntry == docEntry && !p.Closed)
                .OrderBy(p => p.LineNumber)
                .Select(p => p.LineNumber)
                .ToListAsync(ct);
            return lineNumbers;
        }

    }
}
