/*
 * Extends the work order service with a paged order search, the next-document-number setting,
 * removal of an order's plan, and the dispatch of one order into scheduling. The search is
 * composed from a filter query and a row projection, and both stay as database queries until the
 * page is read. Dispatch first runs the same check that CanDispatchAsync gives callers, clears the
 * header dates, and then hands the order to a DispatchRunner inside a transaction where the
 * provider supports one. Two setup rows with an empty user are read: a capacity planning switch,
 * which only turns off for the value N, and the stored next document number.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanning;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanningLink;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.WorkOrders;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;

using System.Globalization;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrdersService : IWorkOrdersRepository
    {
        public async Task<WorkOrderTreeSearchResult> SearchTreeAsync(WorkOrderTreeSearchRequest request, CancellationToken ct = default)
        {
            IQueryable<WorkOrderDB> orders = BuildTreeSearchQuery(request);

            // Counted before paging, so TotalCount covers every row matching the filters and not
            // just the page returned.
            int totalCount = await orders.CountAsync(ct);

            // The page is newest first by DocEntry; a negative Skip becomes 0 and Top is held
            // between 1 and 500, so Top 0 returns one row and Top 1000 returns 500.
            List<WorkOrderTreeRowDto> rows = await ProjectTreeRows(
                    orders
                        .OrderByDescending(w => w.DocEntry)
                        .Skip(Math.Max(request.Skip, 0))
                        .Take(Math.Clamp(request.Top, 1, 500)))
                .ToListAsync(ct);

            return new WorkOrderTreeSearchResult
            {
                TotalCount = totalCount,
                Rows = rows
            };
        }

        /// <summary>
        /// Builds only the filter part of the search, without ordering or paging, so the caller can
        /// both count and page the same query.
        /// </summary>
        internal IQueryable<WorkOrderDB> BuildTreeSearchQuery(WorkOrderTreeSearchRequest request)
        {
            IQueryable<WorkOrderDB> orders = beasContext.WorkOrders.AsNoTracking();

            // A null Closed leaves all orders in. False keeps open orders whose Unvisible is not 1
            // (null counts as 0), plus every order with FlagError 1 whatever its state.
            if (request.Closed == false)
            {
                orders = orders.Where(w => (w.Closed == false && (w.Unvisible ?? 0) != 1) || w.FlagError == 1);
            }
            else if (request.Closed == true)
            {
                orders = orders.Where(w => w.Closed == true);
            }

            string? search = Normalize(request.SearchTerm);
            if (search != null)
            {
                // A numeric term also matches DocEntry exactly, so "42" finds order 42 and any
                // order whose sales order, item or customer name contains "42". A non-numeric term
                // leaves searchNumber null, and that comparison matches nothing.
                int? searchNumber = int.TryParse(search, out int parsedNumber)
                    ? parsedNumber
                    : null;

                string salesOrderSearch = search;
                string itemSearch = search;
                string customerSearch = search;

                orders = orders.Where(w =>
                    w.DocEntry == searchNumber ||
                    (w.SalesOrder != null && w.SalesOrder.Contains(salesOrderSearch)) ||
                    (w.Item != null && w.Item.Contains(itemSearch)) ||
                    (w.CustomerName != null && w.CustomerName.Contains(customerSearch)));
            }

            // An empty list is treated like a null one and does not filter, rather than matching
            // no orders.
            List<int>? docEntries = request.DocEntries;
            if (docEntries != null && docEntries.Count > 0)
            {
                orders = orders.Where(w => docEntries.Contains(w.DocEntry));
            }

            return orders;
        }

        /// <summary>
        /// Maps orders to tree rows in the same database query; ItemName is a correlated lookup
        /// into the item table by item code and comes back null when no item has that code.
        /// </summary>
        internal IQueryable<WorkOrderTreeRowDto> ProjectTreeRows(IQueryable<WorkOrderDB> orders)
        {
            IQueryable<ItemDB> items = beasContext.Items.AsNoTracking();

            return orders.Select(w => new WorkOrderTreeRowDto
            {
                DocEntry = w.DocEntry,
                Closed = w.Closed,
                Locked = w.Locked,
                FlagError = w.FlagError == 1,
                ApsStatus = (w.ApsStatus ?? 0) != 0,
                PicturBitmap = w.PicturBitmap,
                SalesOrder = w.SalesOrder,
                OrderDate = w.OrderDate,
                Project = w.Project,
                CustomerId = w.CustomerId,
                CustomerName = w.CustomerName,
                Item = w.Item,
                ItemName = items.Where(i => i.ItemCode == w.Item).Select(i => i.ItemName).FirstOrDefault(),
                Type = w.Type,
                StartDate = w.StartDate,
                EndDate = w.EndDate,
                DeliveryDate = w.DeliveryDate
            });
        }

        /// <summary>
        /// Whitespace-only input becomes null so no search is applied, and "  42 " becomes "42",
        /// which then parses as a number.
        /// </summary>
        private static string? Normalize(string? value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        public async Task<WorkOrderNextNumberDto> GetNextDocumentNumberAsync(CancellationToken ct = default)
        {
            // Casting to int? lets Max return null on an empty table instead of throwing, and that
            // null becomes 0.
            int highestInUse = await beasContext.WorkOrders
                .AsNoTracking()
                .Select(w => (int?)w.DocEntry)
                .MaxAsync(ct) ?? 0;

            int setupValue = await ReadNumberSetupAsync(ct);

            return new WorkOrderNextNumberDto
            {
                HighestInUse = highestInUse,
                Current = setupValue,
                Suggested = Math.Max(highestInUse + 1, setupValue)
            };
        }

        /// <summary>
        /// Stores the given number as the next-number setup value and returns the recomputed
        /// figures. The returned Suggested can exceed the stored number: storing 50 while 120 is in
        /// use gives 121.
        /// </summary>
        public async Task<WorkOrderNextNumberDto> SetNextDocumentNumberAsync(int number, CancellationToken ct = default)
        {
            if (number <= 0)
                throw new ArgumentException("The next document number must be greater than zero.", nameof(number));

            // The setup row is matched on its trimmed, lower-cased id and an empty user. The
            // entity is tracked so that changing Value below is saved by SaveChangesAsync.
            BeasSysSetupDB? setup = await beasContext.BeasSysSetup
                .FirstOrDefaultAsync(x => x.VariableId.Trim().ToLower() == WorkOrderNumberSetupKey && x.User.Trim() == "", ct);

            // With no setup row yet, one is created under the empty user, so later reads by
            // ReadNumberSetupAsync find it.
            if (setup == null)
            {
                beasContext.BeasSysSetup.Add(new BeasSysSetupDB
                {
                    User = "",
                    VariableId = WorkOrderNumberSetupKey,
                    Value = number.ToString(CultureInfo.InvariantCulture)
                });
            }
            else
            {
                setup.Value = number.ToString(CultureInfo.InvariantCulture);
            }

            await beasContext.SaveChangesAsync(ct);
            logger.LogInformation("Next work order document number set to {Number}.", number);

            // Re-reads from the database so the caller sees the stored value next to the current
            // highest DocEntry.
            return await GetNextDocumentNumberAsync(ct);
        }

        /// <summary>
        /// Deletes the order's resource allocations, planning rows and planning links, leaving the
        /// header and its dates unchanged. Each ExecuteDeleteAsync runs as its own statement at
        /// once, without SaveChanges, and an unknown docEntry simply deletes nothing.
        /// </summary>
        public async Task RemovePlanForBlockedOrderAsync(int docEntry, CancellationToken ct = default)
        {
            await beasContext.ResourceAllocations
                .Where(r => r.DocEntry == docEntry)
                .ExecuteDeleteAsync(ct);

            await beasContext.WorkOrderPlannings
                .Where(p => p.DocEntry == docEntry)
                .ExecuteDeleteAsync(ct);

            await beasContext.WorkOrderPlanningLinks
                .Where(l => l.DocEntry == docEntry)
                .ExecuteDeleteAsync(ct);

            logger.LogInformation(
                "Work order {DocEntry} blocked: time reservations and planning rows deleted, schedule left as is.",
                docEntry);
        }

        /// <summary>
        /// Gives 0 when the setup row is missing or its trimmed value is not an invariant-culture
        /// integer, so GetNextDocumentNumberAsync then falls back to highest in use plus one.
        /// </summary>
        private async Task<int> ReadNumberSetupAsync(CancellationToken ct)
        {
            string? raw = await beasContext.BeasSysSetup
                .AsNoTracking()
                .Where(x => x.VariableId.Trim().ToLower() == WorkOrderNumberSetupKey && x.User.Trim() == "")
                .Select(x => x.Value)
                .FirstOrDefaultAsync(ct);

            return int.TryParse(raw?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value)
                ? value
                : 0;
        }

        // Start/EndDate of an order that has no schedule.
        private static readonly DateTime NoScheduleSentinel = new DateTime(1900, 1, 1);

        /// <summary>
        /// Returns false and changes nothing when the capacity planning switch is N. A missing
        /// switch row counts as switched on. Otherwise an order that does not exist throws.
        /// </summary>
        public async Task<bool> RemoveFromCapacityPlanningAsync(int docEntry, CancellationToken ct = default)
        {
            var switchValue = await beasContext.BeasSysSetup
                .AsNoTracking()
                .Where(s => s.VariableId.Trim() == CapacityPlanningSetupKey && s.User.Trim() == "")
                .Select(s => s.Value)
                .FirstOrDefaultAsync(ct);

            // RENRIZA 0100D0: control program switched off, nothing to delete.
            if (string.Equals(switchValue?.Trim(), "N", StringComparison.OrdinalIgnoreCase))
                return false;

            // Loaded with tracking, because its dates and TimeCalculate are changed and saved
            // below.
            var header = await beasContext.WorkOrders.FirstOrDefaultAsync(w => w.DocEntry == docEntry, ct);
            if (header == null)
                throw new KeyNotFoundException($"Work order '{docEntry}' does not exist.");

            // These four bulk deletes run at once, independent of the later SaveChangesAsync;
            // pools are removed here as well, unlike in RemovePlanForBlockedOrderAsync.
            await beasContext.ResourceAllocations.Where(r => r.DocEntry == docEntry).ExecuteDeleteAsync(ct);
            await beasContext.WorkOrderPools.Where(p => p.DocEntry == docEntry).ExecuteDeleteAsync(ct);
            await beasContext.WorkOrderPlannings.Where(p => p.DocEntry == docEntry).ExecuteDeleteAsync(ct);
            await beasContext.WorkOrderPlanningLinks.Where(l => l.DocEntry == docEntry).ExecuteDeleteAsync(ct);

            // RENRIZA 010050: ANFDAT / ENDDAT to the no-schedule value and AUTRKZ off.
            header.StartDate = NoScheduleSentinel;
            header.EndDate = NoScheduleSentinel;
            // With TimeCalculate at 0, a later CanDispatchAsync reports NotScheduledAutomatically
            // for this order until the flag is set to 1 again.
            header.TimeCalculate = 0;

            await beasContext.SaveChangesAsync(ct);

            logger.LogInformation("Work order {DocEntry} removed from capacity planning (entlasten): plan deleted, schedule cleared.", docEntry);

            return true;
        }

        // RENRIZA 0100D0: the switch 'modul_kapa' (user '') lifts the program entirely. Start/EndDate hold the sentinel value 01.01.1900 when there
        // is no schedule ('Plan weg' writes it, 010050).
        public async Task<WorkOrderDispatchCheckDto> CanDispatchAsync(int docEntry, CancellationToken ct = default)
        {
            // Only the fields the checks need are read, without tracking, so the check has no
            // effect on the context's tracked entities.
            var header = await beasContext.WorkOrders
                .AsNoTracking()
                .Where(w => w.DocEntry == docEntry)
                .Select(w => new
                {
                    w.Closed,
                    w.StartDate,
                    w.EndDate,
                    w.TimeCalculate,
                    w.Locked,
                    w.Unvisible,
                    w.PlanningOrder,
                    w.ApsStatus
                })
                .FirstOrDefaultAsync(ct);

            if (header == null)
                throw new KeyNotFoundException($"WorkOrder with DocEntry '{docEntry}' not found.");

            var switchValue = await beasContext.BeasSysSetup
                .AsNoTracking()
                .Where(s => s.VariableId.Trim() == CapacityPlanningSetupKey && s.User.Trim() == "")
                .Select(s => s.Value)
                .FirstOrDefaultAsync(ct);

            // Only the value N, trimmed and in any case, switches planning off; a missing row or
            // any other value leaves it active.
            var capacityPlanningActive = !string.Equals(switchValue?.Trim(), "N", StringComparison.OrdinalIgnoreCase);

            // The position count is only reported and plays no part in whether dispatch is
            // allowed.
            var positionCount = await beasContext.WorkOrdersPositions
                .AsNoTracking()
                .CountAsync(p => p.DocEntry == docEntry, ct);

            var check = new WorkOrderDispatchCheckDto
            {
                CapacityPlanningActive = capacityPlanningActive,
                ScheduleAutomatically = header.TimeCalculate == 1,
                StartDate = header.StartDate,
                EndDate = header.EndDate,
                PositionCount = positionCount
            };

            // The checks run in this order and the first one that matches sets the blocker, so an
            // order that is both closed and locked reports AlreadyClosed.
            if (!capacityPlanningActive)
            {
                check.Blocker = WorkOrderDispatchBlocker.CapacityPlanningDisabled;
                check.ReasonKey = "WORK_ORDERS.DISPATCH_BLOCKED_CAPACITY_DISABLED";
            }
            else if (header.Closed)
            {
                check.Blocker = WorkOrderDispatchBlocker.AlreadyClosed;
                check.ReasonKey = "WORK_ORDERS.DISPATCH_BLOCKED_ALREADY_CLOSED";
            }
            else if (header.Unvisible == 1)
            {
                check.Blocker = WorkOrderDispatchBlocker.Invisible;
                check.ReasonKey = "WORK_ORDERS.DISPATCH_BLOCKED_INVISIBLE";
            }
            else if (header.Locked && header.PlanningOrder.GetValueOrDefault() == 0)
            {
                check.Blocker = WorkOrderDispatchBlocker.LockedAndNotPlanningOrder;
                check.ReasonKey = "WORK_ORDERS.DISPATCH_BLOCKED_LOCKED";
            }
            else if (header.ApsStatus == 1)
            {
                check.Blocker = WorkOrderDispatchBlocker.AlreadyPlannedByAps;
                check.ReasonKey = "WORK_ORDERS.DISPATCH_BLOCKED_APS_PLANNED";
            }
            else if (!check.ScheduleAutomatically)
            {
                check.Blocker = WorkOrderDispatchBlocker.NotScheduledAutomatically;
                check.ReasonKey = "WORK_ORDERS.DISPATCH_BLOCKED_NOT_AUTO_SCHEDULED";
            }
            else
            {
                check.CanDispatch = true;
            }

            return check;
        }

        /// <summary>
        /// Returns a result with Scheduled false, not an exception, both when the check blocks the
        /// order and when the runner refuses it. A missing order still throws from
        /// CanDispatchAsync.
        /// </summary>
        public async Task<WorkOrderDispatchResultDto> DispatchAsync(int docEntry, string currentUser, CancellationToken ct = default)
        {
            var check = await CanDispatchAsync(docEntry, ct);
            if (!check.CanDispatch)
            {
                return new WorkOrderDispatchResultDto
                {
                    Scheduled = false,
                    ReasonKey = check.ReasonKey ?? "WORK_ORDERS.DISPATCH_BLOCKED_GENERIC"
                };
            }

            // Read separately because the check's projection does not include PriorityId.
            var priorityId = await beasContext.WorkOrders
                .AsNoTracking()
                .Where(w => w.DocEntry == docEntry)
                .Select(w => w.PriorityId)
                .FirstOrDefaultAsync(ct);

            var runner = new DispatchRunner(
                beasContext,
                new DispatchPlanReader(beasContext),
                new ResourceCalendarReader(beasContext),
                logger);

            // A transaction is only opened on relational providers, because providers such as
            // in-memory do not support one. Without it, the header clearing below stays saved even
            // when dispatch is refused.
            IDbContextTransaction tx = null;
            if (beasContext.Database.IsRelational())
                tx = await beasContext.Database.BeginTransactionAsync(ct);

            try
            {
                // RENRIZA: the old allocation is removed at every (re-)dispatch (WOAUSLG).
                await ClearHeaderScheduleAsync(docEntry, currentUser, ct);

                var outcome = await runner.RunAsync(docEntry, priorityId, ct);

                if (!outcome.Scheduled)
                {
                    if (tx != null)
                        await tx.RollbackAsync(ct);

                    logger.LogInformation(
                        "Dispatch of work order {DocEntry} refused: {Refusal} ({Detail})",
                        docEntry, outcome.Refusal, outcome.RefusalDetail);

                    return new WorkOrderDispatchResultDto
                    {
                        Scheduled = false,
                        ReasonKey = RefusalReasonKey(outcome.Refusal),
                        ReasonDetail = outcome.RefusalDetail
                    };
                }

                // Committed only once the runner reports the order as scheduled.
                if (tx != null)
                    await tx.CommitAsync(ct);

                logger.LogInformation(
                    "Dispatched work order {DocEntry}: {Positions} position(s), {Operations} operation(s), {Start} - {End}",
                    docEntry, outcome.PositionsScheduled, outcome.OperationsScheduled, outcome.Start, outcome.End);

                return new WorkOrderDispatchResultDto
                {
                    Scheduled = true,
                    StartDate = outcome.Start,
                    EndDate = outcome.End,
                    PositionsScheduled = outcome.PositionsScheduled,
                    OperationsScheduled = outcome.OperationsScheduled
                };
            }
            finally
            {
                // Disposing a transaction that was never committed rolls it back, which also
                // covers an exception thrown by the runner.
                if (tx != null)
                    await tx.DisposeAsync();
            }
        }

        // RENRIZA 010120 - ERGROSTL/ERGRELOG removal at schedule start: the order owns its allocations exclusively.
        private async Task ClearHeaderScheduleAsync(int docEntry, string currentUser, CancellationToken ct)
        {
            var header = await beasContext.WorkOrders.FirstOrDefaultAsync(w => w.DocEntry == docEntry, ct);
            if (header == null)
                return;

            header.StartDate = null;
            header.EndDate = null;
            header.ModifiedTimestamp = DateTime.Now;
            header.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync(ct);
        }

        /// <summary>
        /// Any refusal without its own key maps to the generic blocked key.
        /// </summary>
        private static string RefusalReasonKey(DispatchRefusal refusal) => refusal switch
        {
            DispatchRefusal.LeadTimeMethod => "WORK_ORDERS.DISPATCH_REFUSED_LEAD_TIME_METHOD",
            DispatchRefusal.UnportedFeature => "WORK_ORDERS.DISPATCH_REFUSED_UNSUPPORTED_ROUTING",
            DispatchRefusal.DoesNotFit => "WORK_ORDERS.DISPATCH_REFUSED_DOES_NOT_FIT",
            _ => "WORK_ORDERS.DISPATCH_BLOCKED_GENERIC"
        };

        /// <summary>
        /// Throws when the precalculation does not exist, and otherwise returns an empty list when
        /// every material line already has an item code.
        /// </summary>
        public async Task<List<WorkOrderFromCalculationMissingItemDto>> GetCalculationLinesWithoutItemCodeAsync(int precalculationId, CancellationToken ct = default)
        {
            var exists = await beasContext.Precalculations.AnyAsync(x => x.Id == precalculationId, ct);
            if (!exists) throw new EntityNotFoundException("PRECALCULATION", precalculationId);

            // Only line type and precalculation are filtered in the database; the cost-element and
            // item-code test runs in memory afterwards, keeping the BuchnrId order.
            var rows = await beasContext.PrecalculationStructures
                .AsNoTracking()
                .Where(x => x.PrecalculationId == precalculationId && x.LineType == CalculationMaterialLine)
                .OrderBy(x => x.BuchnrId)
                .ToListAsync(ct);

            return rows
                .Where(IsMaterialWithoutItemCode)
                .Select(x => new WorkOrderFromCalculationMissingItemDto
                {
                    LineId = x.BuchnrId,
                    Description = x.Description,
                    CostElementKind = x.CostElementKind
                })
                .ToList();
        }

        /// <summary>
        /// A material line (line type 50, cost element kind K or B) that carries no item code yet.
        /// </summary>
        private static bool IsMaterialWithoutItemCode(PrecalculationStructureDB line)
            => line.LineType == CalculationMaterialLine
               && line.CostElementKind is "K" or "B"
               && string.IsNullOrWhiteSpace(line.ItemCode);
    }
}
