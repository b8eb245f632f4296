/*
 * Closes work order positions and holds the helpers that sit around position saves and deletes.
 * CloseAsync returns early when the position is already closed, checks the WIP posting and the
 * close check, and may close open sub-assembly positions first. It then calls WriteCloseAsync,
 * which in one transaction marks the position, its materials and its routings closed, switches its
 * planned reservations to assigned, and writes a change log entry. It may also close the whole
 * work order, and it publishes a webhook only after the commit. The other helpers fill
 * delete-check results, reload a position after capacity planning, run quantity-change follow-ups,
 * map the sub-assembly setting and gather open descendant positions.
 */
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
        /// Mutates and returns the same result instance, with CanDelete forced to false.
        /// LinkedToProject and ChangesNotAllowed get their own translation keys, None gets a null
        /// key, and any other blocker falls back to the generic in-use key.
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
                // When the planner planned the position or refused to dispatch it, the database
                // row may have changed under the tracked entity. Detaching, re-attaching and
                // reloading overwrites the in-memory values with the stored ones. Any failure
                // other than cancellation is logged and swallowed, so a planning error never fails
                // the save that already happened.
                if (outcome.Planned || outcome.Refusal != DispatchRefusal.None)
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
        /// Surrounding whitespace is trimmed, so " 3 " maps to OfferToClose. Null, empty, "2" or
        /// any other value maps to Warn.
        /// </summary>
        private static string SubAssemblyBehaviourOf(string setting) =>
            (setting ?? string.Empty).Trim() switch
            {
                "1" => "Block",
                "3" => "OfferToClose",
                _ => "Warn",
            };

        private async Task<List<int>> CollectOpenSubAssembliesAsync(
            int docEntry,
            int lineNumber,
            CancellationToken ct)
        {
            // Loads only line number, parent line and closed flag for every position of the order
            // in one query, so the tree walk below runs in memory.
            List<(int LineNumber, int? ParentLineNumber, bool Closed)> positions =
                await beasContext.WorkOrdersPositions
                    .AsNoTracking()
                    .Where(position => position.DocEntry == docEntry)
                    .Select(position => new ValueTuple<int, int?, bool>(
                        position.LineNumber,
                        position.ParentLineNumber,
                        position.Closed))
                    .ToListAsync(ct);

            // Positions without a parent are left out. Each parent's children are sorted by line
            // number, which makes the result order stable.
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
            // Breadth-first walk from the given line. Closed children are still enqueued, so open
            // positions below a closed one are found. For example, 10 has children 20 (closed) and
            // 30 (open), and 20 has child 40 (open); this yields [30, 40]. The start line is
            // seeded into visited, so a parent link that cycles back to it neither loops nor
            // reports it.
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

        public async Task<WorkOrderPositionDto> CloseAsync(
            int docEntry,
            int lineNumber,
            string currentUser,
            bool closeSubAssemblies = false,
            CancellationToken ct = default)
        {
            // An already closed position is returned as it is, without the WIP or sub-assembly
            // checks, so closing twice is harmless.
            await EnsureExistsAsync(docEntry, lineNumber);
            if (await beasContext.WorkOrdersPositions
                    .AsNoTracking()
                    .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                    .Select(x => x.Closed)
                    .FirstAsync(ct))
            {
                return await ReadPositionAsync(docEntry, lineNumber);
            }
            await WorkOrderCloseWipPosting.EnsureNotRequiredAsync(beasContext, docEntry, ct);

            WorkOrderPositionCloseCheckDto check = await CanCloseAsync(
                docEntry,
                lineNumber,
                ct);
            // The exception message is the check's reason key when it has one, otherwise a fixed
            // English fallback.
            if (!check.CanClose)
            {
                throw new InvalidOperationException(
                    check.ReasonKey ??
                    $"WorkOrderPosition {docEntry}-{lineNumber} cannot be closed while sub-assemblies are open.");
            }

            if (closeSubAssemblies &&
                check.SubAssemblyBehaviour == "OfferToClose")
            {
                // Only with the caller's opt-in and the OfferToClose setting. The list is walked
                // from its end, so for a breadth-first list the deeper positions close before
                // their parents.
                foreach (int subAssemblyLineNumber in check.OpenSubAssemblies
                    .AsEnumerable()
                    .Reverse())
                {
                    // Sub-assemblies with time receipts stay open. The loop skips them and the
                    // parent still closes afterwards.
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

            return await WriteCloseAsync(docEntry, lineNumber, currentUser, ct);
        }

        private async Task<WorkOrderPositionDto> WriteCloseAsync(
            int docEntry,
            int lineNumber,
            string currentUser,
            CancellationToken ct)
        {
            // Re-checks the closed flag because CloseAsync may reach a sub-assembly that is
            // already closed. In that case nothing is written and no log entry is added.
            if (await beasContext.WorkOrdersPositions
                    .AsNoTracking()
                    .Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
                    .Select(x => x.Closed)
                    .FirstAsync(ct))
            {
                return await ReadPositionAsync(docEntry, lineNumber);
            }

            // A transaction is opened only on relational providers. On others the bulk updates
            // below run without one.
            Microsoft.EntityFrameworkCore.Storage.IDbContextTransaction tx =
                beasContext.Database.IsRelational()
                    ? await beasContext.Database.BeginTransactionAsync(ct)
                    : null;
            try
            {
                // Captured once so the position's close date and any work order close share the
                // same local timestamp.
                var now = DateTime.Now;
                // ExecuteUpdateAsync writes straight to the database and bypasses the change
                // tracker. That is why the result is read back afterwards instead of taken from a
                // tracked entity.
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
                // Only planned reservations linked to this exact work order line are switched to
                // the assigned type. Other reservation types are untouched.
                await beasContext.Reservations
                    .Where(x => x.ReservationType == PlannedReservationType &&
                        x.LinkType == ReservationWorkOrderBaseType &&
                        x.LinkDocEntry == docEntry &&
                        x.LinkLineNum == lineNumber)
                    .ExecuteUpdateAsync(s => s.SetProperty(
                        x => x.ReservationType,
                        AssignedReservationType),
                        ct);
                await changeLog.WriteInfoAsync(
                    WorkOrderPositionChangeLog
                        .Closed(docEntry, lineNumber, currentUser, ChangeLogOrigin),
                    ct);
                bool workOrderClosed = await CloseWorkOrderWithItsLastPositionAsync(
                    docEntry,
                    now,
                    ct);
                // The commit comes before the webhook, so "workorders.closed" is published only
                // for a close that has been persisted.
                if (tx is not null)
                {
                    await tx.CommitAsync(ct);
                }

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
                // Disposing a transaction that was never committed, as happens when any step above
                // throws, rolls back every update made in it.
                if (tx is not null)
                {
                    await tx.DisposeAsync();
                }
            }
        }
        /// <summary>
        /// Returns the open line numbers of the order in ascending order. The list is empty when
        /// every position is closed or the order has no positions.
        /// </summary>
        private async Task<List<int>> OpenLineNumbersAsync(
            int docEntry,
            CancellationToken ct = default)
        {
            return await beasContext.WorkOrdersPositions
                .AsNoTracking()
                .Where(p => p.DocEntry == docEntry && !p.Closed)
                .OrderBy(p => p.LineNumber)
                .Select(p => p.LineNumber)
                .ToListAsync(ct);
        }

    }
}
