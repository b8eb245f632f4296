/*
 * Manages maintenance orders: reading them joined with their plans, and creating, updating and
 * deleting them with their business rules. Reads go through Get, which every lookup reuses so
 * results always carry plan data when a plan matches. Writes use tracked entities from FindAsync,
 * so changes are persisted by the SaveChangesAsync call at the end of each operation. Closing an
 * order checks the work order's time stamps and closes linked documents. Deleting first checks
 * every affected order for follow-up documents, then removes related interruptions and allocations
 * together with the orders in a single save.
 */
using System.Data;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Resource.MaintenanceOrder;
using BeasBusiness.Models.Maintenance.MaintenancePlan;
using BeasBusiness.Models.Resource.MaintenanceOrder;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Others;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using LinqKit;


namespace BeasBusiness.Services.Implementations.Entities.Resources.MaintenanceOrders
{
    public partial class MaintenanceOrdersService : IMaintenanceOrdersRepository
    {
        /// <summary>
        /// Left join on maintenance number and plan id, so an order with no matching plan is still
        /// returned with a null plan. AsExpandable lets the mapper's Invoke be expanded into the
        /// SQL query instead of running in memory.
        /// </summary>
        public IQueryable<MaintenanceOrderDto> Get() => from o in beasContext.MaintenanceOrders.AsNoTracking().AsExpandable() join p in beasContext.MaintenancePlans.AsNoTracking() on new { o.MaintenanceNumber, o.PlanId } equals new { p.MaintenanceNumber, p.PlanId } into plans from plan in plans.DefaultIfEmpty() select MaintenanceOrderMapper.FromDbToDto.Invoke(o, plan);
        /// <summary>
        /// Applied when a create request leaves Status null; ClosedStatus is the value whose
        /// transition triggers the closing checks in UpdateAsync.
        /// </summary>
        private const int DefaultStatus = 1;
        private const int ClosedStatus = 2;
        /// <summary>
        /// Both strings are compared against trimmed column values in RemoveInterruptionsAsync.
        /// </summary>
        private const string InterruptionBaseType = "mtc";
        private const string InterruptionAllocationDocType = "interruption";
        private readonly BeasDbContext beasContext;
        private readonly IMaintenanceOrderDocumentsRepository orderDocuments;

        public MaintenanceOrdersService(
            BeasDbContext beasContext,
            IMaintenanceOrderDocumentsRepository orderDocuments)
        {
            this.beasContext = beasContext;
            this.orderDocuments = orderDocuments;
        }

        public async Task<MaintenanceOrderDto?> GetByKeyAsync(int maintenanceNumber, string planId, int docEntry)
        {
            return await Get().FirstOrDefaultAsync(x => x.MaintenanceNumber == maintenanceNumber
                                                       && x.PlanId == planId
                                                       && x.DocEntry == docEntry);
        }

        public async Task<MaintenanceOrderDto> CreateAsync(MaintenanceOrderDto dto, string currentUser)
        {
            // The trimmed plan id is used both for the existence check and for the stored row, so
            // they always agree.
            var planId = dto.PlanId.Trim();
            await ValidatePlanExistsAsync(dto.MaintenanceNumber, planId);

            // Serializable isolation keeps the max read and the insert below together against
            // concurrent creates that would otherwise compute the same DocEntry.
            await using var tx = await beasContext.Database.BeginTransactionAsync(IsolationLevel.Serializable);

            // DocEntry is one more than the largest across all orders, not per plan: a max of 41
            // gives 42. On an empty table the nullable max is null, null + 1 stays null, and the
            // fallback yields 1.
            var docEntry = await beasContext.MaintenanceOrders.MaxAsync(x => (int?)x.DocEntry) + 1 ?? 1;
            // One timestamp feeds the default date and both audit fields, so they are identical on
            // a new row.
            var now = DateTime.Now;
            var dbEntity = new MaintenanceOrderDB
            {
                MaintenanceNumber = dto.MaintenanceNumber,
                PlanId = planId,
                DocEntry = docEntry,
                Date = dto.Date ?? now,
                Remarks = dto.Remarks,
                Status = dto.Status ?? DefaultStatus,
                WorkOrderId = dto.WorkOrderId,
                RecurrenceId = dto.RecurrenceId,
                UDF1 = dto.UDF1,
                UDF2 = dto.UDF2,
                UDF3 = dto.UDF3,
                UDF4 = dto.UDF4,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };

            beasContext.MaintenanceOrders.Add(dbEntity);
            await beasContext.SaveChangesAsync();
            await tx.CommitAsync();

            // Re-reading through Get adds plan data; if that read finds nothing, the entity is
            // mapped without a plan.
            var result = await GetByKeyAsync(dbEntity.MaintenanceNumber, dbEntity.PlanId, dbEntity.DocEntry);
            return result ?? MaintenanceOrderMapper.ToDto(dbEntity, null);
        }

        public async Task<MaintenanceOrderDto> UpdateAsync(int maintenanceNumber, string planId, int docEntry, MaintenanceOrderDto dto, string currentUser)
        {
            var dbEntity = await FindAsync(maintenanceNumber, planId, docEntry);
            EnsureDateUnchanged(dbEntity, dto.Date);

            // Runs only on the transition into closed; saving an already closed order as closed
            // skips the checks.
            if (dto.Status == ClosedStatus && dbEntity.Status != ClosedStatus)
            {
                await EnsureNoOpenTimeStampsAsync(dbEntity);
                // Called before this order's own changes are saved, and only after the time-stamp
                // check has passed.
                await orderDocuments.CloseLinkedDocumentsAsync(maintenanceNumber, planId, docEntry, currentUser);
            }

            // Remarks and the UDF fields take the request values as given, so null clears them;
            // Status and WorkOrderId keep their current values when the request omits them.
            dbEntity.Remarks = dto.Remarks;
            dbEntity.Status = dto.Status ?? dbEntity.Status;
            dbEntity.WorkOrderId = dto.WorkOrderId ?? dbEntity.WorkOrderId;
            dbEntity.UDF1 = dto.UDF1;
            dbEntity.UDF2 = dto.UDF2;
            dbEntity.UDF3 = dto.UDF3;
            dbEntity.UDF4 = dto.UDF4;
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();
            return await GetByKeyAsync(maintenanceNumber, planId, docEntry)
                ?? MaintenanceOrderMapper.ToDto(dbEntity, null);
        }

        public async Task DeleteAsync(int maintenanceNumber, string planId, int docEntry, bool wholeSeries = false)
        {
            var order = await FindAsync(maintenanceNumber, planId, docEntry);
            // A whole-series delete covers every order of the same plan sharing the recurrence id;
            // without a recurrence id it falls back to the single order.
            var orders = wholeSeries && order.RecurrenceId is { } recurrenceId
                ? await beasContext.MaintenanceOrders
                    .Where(x => x.MaintenanceNumber == maintenanceNumber
                                && x.PlanId == planId
                                && x.RecurrenceId == recurrenceId)
                    .ToListAsync()
                : [order];

            // Every order is checked before anything is removed, so one blocked order stops the
            // whole delete.
            foreach (var item in orders)
            {
                EnsureHasNoFollowUpDocuments(item);
            }

            var docEntries = orders.Select(x => x.DocEntry).ToList();
            // Interruptions and allocations are only marked for removal here and are saved with
            // the orders in the same SaveChangesAsync call.
            await RemoveInterruptionsAsync(docEntries);
            beasContext.MaintenanceOrders.RemoveRange(orders);
            await beasContext.SaveChangesAsync();
        }

        private static void EnsureHasNoFollowUpDocuments(MaintenanceOrderDB order)
        {
            var entities = new List<string>();
            // Null or non-positive ids count as no link; the exception lists every linked kind
            // found.
            if (order.WorkOrderId is > 0)
                entities.Add("WORK_ORDER");
            if (order.ServiceCallId is > 0)
                entities.Add("SERVICE_CALL");

            if (entities.Count > 0)
                throw new EntityInUseException(
                    "MAINTENANCE_ORDER",
                    [order.MaintenanceNumber, order.PlanId, order.DocEntry],
                    entities.ToArray());
        }

        private async Task RemoveInterruptionsAsync(List<int> docEntries)
        {
            // Widening to int? makes the list's element type match BaseDocumentNumber in the
            // Contains call. Downtimes are matched by DocEntry alone.
            var orderNumbers = docEntries.Select(x => (int?)x).ToList();
            var interruptions = await beasContext.ResourceDowntimes
                .Where(x => x.BaseType != null
                            && x.BaseType.Trim() == InterruptionBaseType
                            && orderNumbers.Contains(x.BaseDocumentNumber))
                .ToListAsync();

            // Without interruptions there can be no linked allocations, so the second query is
            // skipped.
            if (interruptions.Count == 0)
                return;

            // Allocations point at a downtime through their DocEntry, which holds the downtime's
            // internal number.
            var interruptionNumbers = interruptions.Select(x => (int?)x.InternalNumber).ToList();
            var allocations = await beasContext.ResourceAllocations
                .Where(x => x.DocType != null
                            && x.DocType.Trim() == InterruptionAllocationDocType
                            && interruptionNumbers.Contains(x.DocEntry))
                .ToListAsync();

            beasContext.ResourceAllocations.RemoveRange(allocations);
            beasContext.ResourceDowntimes.RemoveRange(interruptions);
        }

        private async Task EnsureNoOpenTimeStampsAsync(MaintenanceOrderDB order)
        {
            // An order with no positive work order id has nothing to check and may close.
            if (order.WorkOrderId is not int workOrder || workOrder <= 0)
                return;

            // Any time-stamp row for the work order counts as open.
            var hasOpenStamps = await beasContext.WorkOrderTimeStamps
                .AnyAsync(x => x.DocEntry == workOrder);

            if (hasOpenStamps)
            {
                throw new BusinessRuleException(
                    "MAINTENANCE_ORDER_OPEN_TIME_STAMPS",
                    "SYSTEM.MESSAGES.ERRORS.MAINTENANCE_ORDER_OPEN_TIME_STAMPS",
                    $"Maintenance order {order.DocEntry} cannot be closed: work order {workOrder} still has open time stamps.")
                {
                    Params = new Dictionary<string, object>
                    {
                        ["docEntry"] = order.DocEntry,
                        ["workOrder"] = workOrder
                    },
                    MessageParams = new Dictionary<string, object>
                    {
                        ["docEntry"] = order.DocEntry,
                        ["workOrder"] = workOrder
                    }
                };
            }
        }

        private static void EnsureDateUnchanged(MaintenanceOrderDB order, DateTime? requestedDate)
        {
            // Passes only when a date is sent and falls on the same calendar day as the stored
            // one, so 08:00 stored and 17:30 requested on that day is accepted. A missing
            // requested date or a stored null always throws.
            if (requestedDate.HasValue && requestedDate.Value.Date == order.Date?.Date)
                return;

            throw new BusinessRuleException(
                "MAINTENANCE_ORDER_DATE_LOCKED",
                "SYSTEM.MESSAGES.ERRORS.MAINTENANCE_ORDER_DATE_LOCKED",
                $"The date of maintenance order {order.DocEntry} cannot be changed. Delete the order and create a new one.")
            {
                Params = new Dictionary<string, object> { ["docEntry"] = order.DocEntry },
                MessageParams = new Dictionary<string, object> { ["docEntry"] = order.DocEntry }
            };
        }

        /// <summary>
        /// Tracked query, unlike Get, so edits and removals on the returned entity are written by
        /// SaveChangesAsync.
        /// </summary>
        private async Task<MaintenanceOrderDB> FindAsync(int maintenanceNumber, string planId, int docEntry) =>
            await beasContext.MaintenanceOrders.FirstOrDefaultAsync(x =>
                x.MaintenanceNumber == maintenanceNumber
                && x.PlanId == planId
                && x.DocEntry == docEntry)
            ?? throw new EntityNotFoundException("MAINTENANCE_ORDER", maintenanceNumber, planId, docEntry);

        private async Task ValidatePlanExistsAsync(int maintenanceNumber, string planId)
        {
            var exists = await beasContext.MaintenancePlans.AsNoTracking()
                .AnyAsync(x => x.MaintenanceNumber == maintenanceNumber && x.PlanId == planId);

            // A missing plan raises ArgumentException before any transaction is opened.
            if (!exists)
                throw new ArgumentException($"Maintenance plan '{maintenanceNumber}/{planId}' does not exist.");
        }
    }
}
