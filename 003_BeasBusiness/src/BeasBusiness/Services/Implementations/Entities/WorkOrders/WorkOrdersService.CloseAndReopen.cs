/*
 * Closes and reopens work orders with bulk set-based updates to the header, its positions,
 * materials, routings and linked reservations. These updates share one database transaction when
 * the provider is relational. Closing asks CanCloseAsync which lines are still open and whether
 * confirmation is needed. Reopening reads the header's closed flag and hands the row updates to
 * ReopenRowsAsync, which reopens the header first through ReopenHeaderAsync. Both public paths
 * commit, publish a webhook and return the order reloaded through GetByKeyAsync. Also holds
 * helpers for a created event, reading a message from a JSON error body, and listing tree position
 * statuses.
 */
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.ChangeLog;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Others.Webhooks;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrdersService : IWorkOrdersRepository
    {
        public async Task<WorkOrderDto> CloseAsync(
            int docEntry,
            string currentUser,
            bool force = false,
            CancellationToken ct = default)
        {
            // A hard blocker throws whatever force is; the exception message prefers ReasonKey
            // over the built text.
            var check = await CanCloseAsync(docEntry, ct);
            if (!check.CanClose)
            {
                throw new InvalidOperationException(
                    check.ReasonKey ?? $"WorkOrder {docEntry} cannot be closed ({check.Blocker}).");
            }
            // A close that only needs confirmation goes ahead only when the caller passes force as
            // true.
            if (check.RequiresConfirmation && !force)
            {
                throw new InvalidOperationException(
                    check.ReasonKey ?? $"WorkOrder {docEntry} needs confirmation before it can be closed.");
            }

            // The WIP posting check runs only when lines are still open, and before any
            // transaction begins, so a failure here leaves nothing to roll back.
            if (check.OpenLineNumbers.Count > 0)
            {
                await WorkOrderCloseWipPosting.EnsureNotRequiredAsync(beasContext, docEntry, ct);
            }

            // Non-relational providers have no transactions, so tx stays null and each update
            // below stands on its own with no rollback.
            IDbContextTransaction? tx = beasContext.Database.IsRelational()
                ? await beasContext.Database.BeginTransactionAsync(ct)
                : null;

            try
            {
                // One local timestamp is taken so the closed positions and the header get the same
                // ClosedDate.
                var now = DateTime.Now;

                if (check.OpenLineNumbers.Count > 0)
                {
                    // ExecuteUpdateAsync writes straight to the database and skips the change
                    // tracker, so any entities already tracked by beasContext keep their old
                    // values.
                    var open = check.OpenLineNumbers;
                    await beasContext.WorkOrdersPositions
                        .Where(x => x.DocEntry == docEntry && open.Contains(x.LineNumber))
                        .ExecuteUpdateAsync(
                            s => s
                                .SetProperty(x => x.Closed, true)
                                .SetProperty(x => x.ClosedDate, now)
                                .SetProperty(x => x.ClosedUser, currentUser),
                            ct);

                    await beasContext.WorkOrderMaterials
                        .Where(x => x.DocEntry == docEntry && open.Contains(x.LineNumber))
                        .ExecuteUpdateAsync(
                            s => s.SetProperty(x => x.Closed, true),
                            ct);

                    await beasContext.WorkOrderRoutings
                        .Where(x => x.DocEntry == docEntry && open.Contains(x.LineNumber))
                        .ExecuteUpdateAsync(
                            s => s.SetProperty(x => x.Closed, true),
                            ct);

                    // Reservations of type "P" linked to the closing lines become "A";
                    // ReopenRowsAsync turns "A" back into "P".
                    await beasContext.Reservations
                        .Where(x => x.ReservationType == "P"
                                    && x.LinkType == "wo"
                                    && x.LinkDocEntry == docEntry
                                    && x.LinkLineNum != null
                                    && open.Contains(x.LinkLineNum.Value))
                        .ExecuteUpdateAsync(
                            s => s.SetProperty(x => x.ReservationType, "A"),
                            ct);

                    // One change-log entry is written for each closed line, inside the same
                    // transaction as the updates.
                    await changeLog.WriteInfoRangeAsync(
                        [.. open.Select(lineNumber =>
                            WorkOrderPositionChangeLog.Closed(docEntry, lineNumber, currentUser, ChangeLogOrigin))],
                        ct);
                }

                // The header is closed even when no line was open; ClosedUser is set on the
                // positions only.
                await beasContext.WorkOrders
                    .Where(x => x.DocEntry == docEntry)
                    .ExecuteUpdateAsync(
                        s => s
                            .SetProperty(x => x.Closed, true)
                            .SetProperty(x => x.ClosedDate, now),
                        ct);

                if (tx != null)
                {
                    // Committing before the webhook means subscribers never hear of a close that
                    // was rolled back; a failing publish leaves the close committed.
                    await tx.CommitAsync(ct);
                }

                await WebhookDomainEvents.PublishWorkOrderEventAsync(webhookPublisher, "workorders.closed", docEntry);

                // The order is reloaded after the commit; if it is gone, EntityNotFoundException
                // is thrown.
                var result = await GetByKeyAsync(docEntry);
                return result ?? throw new EntityNotFoundException("WORK_ORDER", docEntry);
            }
            finally
            {
                if (tx != null)
                {
                    // Disposing a transaction that was never committed rolls it back, so an
                    // exception before CommitAsync undoes every update above.
                    await tx.DisposeAsync();
                }
            }
        }

        public async Task<WorkOrderDto> ReopenAsync(
            int docEntry,
            bool reopenPositions,
            string currentUser,
            CancellationToken ct = default)
        {
            // Projecting to bool? tells a missing order (null) apart from an open one (false).
            var header = await beasContext.WorkOrders
                .AsNoTracking()
                .Where(x => x.DocEntry == docEntry)
                .Select(x => (bool?)x.Closed)
                .FirstOrDefaultAsync(ct);

            if (!header.HasValue)
            {
                throw new EntityNotFoundException("WORK_ORDER", docEntry);
            }
            if (!header.Value)
            {
                // The exception carries a code, a translation key, fallback text and the docEntry
                // as a parameter for the message.
                throw new BusinessRuleException(
                    "WO_REOPEN_NOT_CLOSED",
                    "SYSTEM.MESSAGES.ERRORS.WO_REOPEN_NOT_CLOSED",
                    "This work order is not closed.")
                {
                    Params = new Dictionary<string, object?> { ["docEntry"] = docEntry },
                };
            }

            IDbContextTransaction? tx = beasContext.Database.IsRelational()
                ? await beasContext.Database.BeginTransactionAsync(ct)
                : null;

            try
            {
                // The result is true only if this call flipped the header itself. A concurrent
                // reopen between the read above and this update makes it false.
                var headerReopened = await ReopenRowsAsync(beasContext, docEntry, reopenPositions, ct);

                // The header change-log entry is written even when headerReopened is false.
                await changeLog.WriteInfoAsync(
                    WorkOrderPositionChangeLog.HeaderReopened(docEntry, currentUser, ChangeLogOrigin),
                    ct);

                if (reopenPositions)
                {
                    await changeLog.WriteInfoAsync(
                        WorkOrderPositionChangeLog.AllPositionsReopened(docEntry, currentUser, ChangeLogOrigin),
                        ct);
                }

                if (tx != null)
                {
                    await tx.CommitAsync(ct);
                }

                if (headerReopened)
                {
                    // The webhook fires only when this call actually reopened the header, so a
                    // lost race publishes nothing.
                    await WebhookDomainEvents.PublishWorkOrderEventAsync(webhookPublisher, "workorders.reopened", docEntry);
                }

                var result = await GetByKeyAsync(docEntry);
                return result ?? throw new EntityNotFoundException("WORK_ORDER", docEntry);
            }
            finally
            {
                if (tx != null)
                {
                    await tx.DisposeAsync();
                }
            }
        }

        /// <summary>
        /// Static and given the context, so other callers can run it inside their own transaction.
        /// With reopenPositions false only the header changes. With it true, every position,
        /// material and routing of the order is reopened, however each was closed. The return value
        /// reflects the header update alone.
        /// </summary>
        internal static async Task<bool> ReopenRowsAsync(
            BeasDbContext context,
            int docEntry,
            bool reopenPositions,
            CancellationToken ct)
        {
            var reopened = await ReopenHeaderAsync(context, docEntry, ct);

            if (!reopenPositions)
            {
                return reopened;
            }

            await context.WorkOrdersPositions
                .Where(x => x.DocEntry == docEntry)
                .ExecuteUpdateAsync(s => s.SetProperty(x => x.Closed, false), ct);

            await context.WorkOrderMaterials
                .Where(x => x.DocEntry == docEntry)
                .ExecuteUpdateAsync(s => s.SetProperty(x => x.Closed, false), ct);

            await context.WorkOrderRoutings
                .Where(x => x.DocEntry == docEntry)
                .ExecuteUpdateAsync(s => s.SetProperty(x => x.Closed, false), ct);

            // This update has no line-number filter, so every "A" reservation linked to the order
            // becomes "P", not only those switched by CloseAsync.
            await context.Reservations
                .Where(x => x.ReservationType == "A"
                            && x.LinkType == "wo"
                            && x.LinkDocEntry == docEntry)
                .ExecuteUpdateAsync(s => s.SetProperty(x => x.ReservationType, "P"), ct);

            return reopened;
        }

        /// <summary>
        /// The Closed filter makes the update conditional. One affected row means this call
        /// reopened the header; zero means the order is missing or already open.
        /// </summary>
        internal static async Task<bool> ReopenHeaderAsync(BeasDbContext context, int docEntry, CancellationToken ct)
        {
            var closed = true;
            var affected = await context.WorkOrders
                .Where(x => x.DocEntry == docEntry && x.Closed == closed)
                .ExecuteUpdateAsync(s => s.SetProperty(x => x.Closed, false), ct);
            return affected > 0;
        }

        /// <summary>
        /// The docEntry string serves both as the event key and as the id in the event data.
        /// </summary>
        private async Task PublishCreatedAsync(int docEntry) =>
            await webhookPublisher.PublishAsync(
                "workorders.created",
                docEntry.ToString(),
                new WebhookEventData(ChangeLogOrigin, "created", docEntry.ToString()));

        /// <summary>
        /// Accepts error.message either as a plain string or as an object with a "value" property.
        /// Other shapes and blank bodies give null, and malformed JSON is logged at debug level and
        /// also gives null.
        /// </summary>
        private string? ExtractSapErrorMessage(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
            {
                return null;
            }

            try
            {
                using var doc = JsonDocument.Parse(body);
                if (!doc.RootElement.TryGetProperty("error", out var err))
                {
                    return null;
                }
                if (!err.TryGetProperty("message", out var msg))
                {
                    return null;
                }
                if (msg.ValueKind == JsonValueKind.String)
                {
                    return msg.GetString();
                }
                if (msg.ValueKind == JsonValueKind.Object && msg.TryGetProperty("value", out var val))
                {
                    return val.GetString();
                }
            }
            catch (JsonException ex)
            {
                logger.LogDebug(ex, "Failed to parse SAP error response body");
            }

            return null;
        }

        public async Task<List<WorkOrderTreePositionStatusDto>> GetTreePositionStatusesAsync(
            IReadOnlyCollection<int> docEntries,
            CancellationToken ct = default)
        {
            // Duplicate ids are removed, and an empty input returns an empty list without touching
            // the database.
            var ids = docEntries.Distinct().ToList();
            if (ids.Count == 0)
            {
                return [];
            }

            // Today's date is passed to the query builder as its reference date, and the rows come
            // back sorted by DocEntry, then LineNumber.
            return await BuildTreePositionStatusQuery(ids, DateTime.Today)
                .OrderBy(s => s.DocEntry)
                .ThenBy(s => s.LineNumber)
                .ToListAsync(ct);
        }
    }
}
