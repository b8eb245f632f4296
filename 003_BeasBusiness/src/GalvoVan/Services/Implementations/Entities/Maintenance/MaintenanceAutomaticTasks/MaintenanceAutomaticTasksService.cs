/*
 * Runs one automatic maintenance pass and manages the scheduled server task entry that triggers
 * it. First, active plans whose piece, hour or day counters have reached a threshold become new
 * maintenance orders. Then every open order whose plan wants automatic documents is loaded once,
 * and missing work orders, service calls, activities and interruptions are created for the orders
 * within their lead days. Orders are created before the open orders are loaded, so an order
 * created in this pass can get documents in the same pass. Each failure is added to the result's
 * error list instead of stopping the run.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Maintenance.MaintenanceHistory;
using BeasBusiness.Models.Maintenance.MaintenancePlan;
using BeasBusiness.Models.Resource.MaintenanceOrder;
using BeasBusiness.Models.ServerTask;
using BeasBusiness.Others.Maintenance;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.Globalization;

namespace BeasBusiness.Services.Implementations.Entities.Maintenance.MaintenanceAutomaticTasks
{
    public class MaintenanceAutomaticTasksService : IMaintenanceAutomaticTasksRepository
    {
        /// <summary>
        /// Create-mode value that means this service generates that kind of document. The plans'
        /// mode fields are compared against it.
        /// </summary>
        private const int CreateAutomatically = 2;
        /// <summary>
        /// Used both as the active flag for plans and for the server task row, so one value means
        /// "active" in both tables.
        /// </summary>
        private const int ActivePlan = 1;
        private const int InWorkOrderStatus = 1;
        /// <summary>
        /// Only this status excludes an order from the open set. New orders get InWorkOrderStatus,
        /// and a null status also counts as open.
        /// </summary>
        private const int ClosedOrderStatus = 2;
        private const string ServerTaskName = "Maintenance";

        private readonly BeasDbContext beasContext;
        private readonly IMaintenancePlansRepository plans;
        private readonly IMaintenanceOrdersRepository orders;
        private readonly IMaintenanceOrderDocumentsRepository orderDocuments;

        public MaintenanceAutomaticTasksService(
            BeasDbContext beasContext,
            IMaintenancePlansRepository plans,
            IMaintenanceOrdersRepository orders,
            IMaintenanceOrderDocumentsRepository orderDocuments)
        {
            this.beasContext = beasContext;
            this.plans = plans;
            this.orders = orders;
            this.orderDocuments = orderDocuments;
        }

        public async Task<MaintenanceAutomaticTaskResultDto> RunAsync(string currentUser)
        {
            MaintenanceAutomaticTaskResultDto result = new();

            result.OrdersCreated = await CreateDueOrdersAsync(currentUser, result.Errors);

            List<PendingOrder> openOrders = await LoadOpenOrdersAsync();
            // History is read once, before any document is created. Each of the three history
            // checks below looks for a different history type, so documents created earlier in
            // this pass do not affect them.
            Dictionary<int, HashSet<int>> historyByOrder = await LoadHistoryTypesAsync(openOrders);
            // Captured once so every due check in this pass compares against the same day, even if
            // the run crosses midnight.
            DateTime today = DateTime.Today;

            result.WorkOrdersCreated = await CreateDocumentsAsync(
                openOrders.Where(x =>
                    x.Plan.WorkOrderCreateMode == CreateAutomatically &&
                    x.Order.WorkOrderId.GetValueOrDefault() == 0 &&
                    IsDue(x.Order, x.Plan.WorkOrderLeadDays, today)),
                orderDocuments.CreateWorkOrderAsync,
                currentUser,
                result.Errors);

            result.ServiceCallsCreated = await CreateDocumentsAsync(
                openOrders.Where(x =>
                    x.Plan.ServiceCallCreateMode == CreateAutomatically &&
                    !HasHistory(historyByOrder, x.Order, MaintenanceHistoryTypes.ServiceCallCreated) &&
                    IsDue(x.Order, x.Plan.ServiceCallLeadDays, today)),
                orderDocuments.CreateServiceCallAsync,
                currentUser,
                result.Errors);

            result.ActivitiesCreated = await CreateDocumentsAsync(
                openOrders.Where(x =>
                    x.Plan.ActivityCreateMode == CreateAutomatically &&
                    !HasHistory(historyByOrder, x.Order, MaintenanceHistoryTypes.ActivityCreated) &&
                    IsDue(x.Order, x.Plan.ActivityLeadDays, today)),
                orderDocuments.CreateActivityAsync,
                currentUser,
                result.Errors);

            result.InterruptionsCreated = await CreateDocumentsAsync(
                openOrders.Where(x =>
                    x.Plan.InterruptionCreateMode == CreateAutomatically &&
                    !HasHistory(historyByOrder, x.Order, MaintenanceHistoryTypes.InterruptionCreated) &&
                    IsDue(x.Order, x.Plan.InterruptionLeadDays, today)),
                orderDocuments.CreateInterruptionAsync,
                currentUser,
                result.Errors);

            return result;
        }

        public async Task<MaintenanceAutomaticTaskStatusDto> GetStatusAsync()
        {
            // Several rows can match once names are trimmed. Registered only needs one of them,
            // and Active is true if any one has Active equal to 1.
            List<int?> tasks = await beasContext.ServerTasks
                .AsNoTracking()
                .Where(x => x.Name != null && x.Name.Trim() == ServerTaskName)
                .Select(x => x.Active)
                .ToListAsync();

            return new MaintenanceAutomaticTaskStatusDto
            {
                Registered = tasks.Count > 0,
                Active = tasks.Any(x => x == ActivePlan)
            };
        }

        public async Task<MaintenanceAutomaticTaskStatusDto> RegisterAsync(string currentUser)
        {
            // On relational providers a serializable transaction covers the existence check, the
            // max-number read and the insert, so two concurrent registrations cannot both add a
            // row. Non-relational providers run without a transaction.
            await using Microsoft.EntityFrameworkCore.Storage.IDbContextTransaction? tx =
                beasContext.Database.IsRelational()
                    ? await beasContext.Database.BeginTransactionAsync(global::System.Data.IsolationLevel.Serializable)
                    : null;

            // Registration is idempotent: when a matching task already exists, nothing is written
            // and only the status is returned.
            if (!await beasContext.ServerTasks.AnyAsync(x => x.Name != null && x.Name.Trim() == ServerTaskName))
            {
                DateTime now = DateTime.Now;
                // The next free number is one above the current maximum. An empty table yields
                // null, which becomes 0, so the first task gets 1; a maximum of 7 gives 8.
                int number = (await beasContext.ServerTasks.MaxAsync(x => (int?)x.Number)).GetValueOrDefault() + 1;

                beasContext.ServerTasks.Add(new ServerTaskDB
                {
                    Number = number,
                    Name = ServerTaskName,
                    Description = "Create automatic tasks related with maintenance tasks:\n create pending work orders, service calls and activities",
                    TypeId = "S",
                    Active = ActivePlan,
                    FromTime = 14400, // 04:00:00
                    ToTime = 86340, // 23:59:00
                    Repeat = 0,
                    RepeatInterval = 60,
                    Weekdays = "XXXXXXX",
                    Command = "object=ue_maintenance=automatictasks",
                    CreatedTimestamp = now,
                    CreatedUser = currentUser,
                    ModifiedTimestamp = now,
                    ModifiedUser = currentUser
                });

                await beasContext.SaveChangesAsync();
            }

            // If anything above throws, this commit is skipped and disposing the transaction
            // discards the uncommitted work.
            if (tx != null)
                await tx.CommitAsync();

            // Read after the commit, so the returned status reflects the row just added.
            return await GetStatusAsync();
        }

        private async Task<int> CreateDueOrdersAsync(string currentUser, List<string> errors)
        {
            int created = 0;

            // Plans with no positive piece, hour or day threshold are left out here, because
            // IsCounterDue could never find them due.
            List<MaintenancePlanDB> automatedPlans = await beasContext.MaintenancePlans
                .AsNoTracking()
                .Where(x => x.Active == ActivePlan &&
                    (x.EveryPieces > 0 || x.EveryHours > 0 || x.MaxDays > 0))
                .ToListAsync();

            foreach (MaintenancePlanDB plan in automatedPlans)
            {
                try
                {
                    MaintenancePlanCountersDto counters =
                        await plans.GetCountersAsync(plan.MaintenanceNumber, plan.PlanId);

                    if (!IsCounterDue(plan, counters))
                        continue;

                    // Running hours are reported in minutes in the remarks, so 2.5 hours becomes
                    // 150.
                    decimal runningMinutes =
                        counters.RunningHoursSinceLastMaintenance * 60;

                    // Invariant culture keeps the decimal point fixed, and "0.##" keeps at most
                    // two decimals. For example, 1200 pieces, 2.5 hours and unknown days give
                    // P(1200)/R(150)/D(-).
                    string remarks = string.Create(
                        CultureInfo.InvariantCulture,
                        $"Created maintenance order. P({counters.PiecesSinceLastMaintenance:0.##})/R({runningMinutes:0.##})/D({counters.DaysSinceLastMaintenance?.ToString(CultureInfo.InvariantCulture) ?? "-"})");

                    // DocEntry 0 is sent in. The history entry below uses the DocEntry of the
                    // returned order, not this 0.
                    MaintenanceOrderDto order = await orders.CreateAsync(new MaintenanceOrderDto
                    {
                        MaintenanceNumber = plan.MaintenanceNumber,
                        PlanId = plan.PlanId,
                        DocEntry = 0,
                        Date = DateTime.Now,
                        Remarks = remarks,
                        Status = InWorkOrderStatus
                    }, currentUser);

                    await MaintenanceHistoryWriter.AddAsync(
                        beasContext,
                        order.MaintenanceNumber,
                        order.PlanId,
                        order.DocEntry,
                        MaintenanceHistoryTypes.MaintenanceOrderCreated,
                        order.DocEntry,
                        remarks,
                        currentUser);

                    // Persists the pending history entry. The plan is counted only after this save
                    // succeeds.
                    await beasContext.SaveChangesAsync();
                    created++;
                }
                catch (Exception ex)
                {
                    // Drops whatever this plan left tracked, so the next plan's SaveChangesAsync
                    // does not retry the failed changes.
                    beasContext.ChangeTracker.Clear();
                    errors.Add($"Maintenance {plan.MaintenanceNumber}, plan {plan.PlanId}: {ex.Message}");
                }
            }

            return created;
        }

        /// <summary>
        /// The plan is due as soon as any one threshold is reached; thresholds of zero or null are
        /// ignored. With EveryPieces 1000 and 1200 pieces counted, the plan is due. A day threshold
        /// never triggers while the day count is unknown.
        /// </summary>
        private static bool IsCounterDue(MaintenancePlanDB plan, MaintenancePlanCountersDto counters)
        {
            return
                (plan.EveryPieces > 0 && plan.EveryPieces <= counters.PiecesSinceLastMaintenance) ||
                (plan.EveryHours > 0 && plan.EveryHours <= counters.RunningHoursSinceLastMaintenance) ||
                (plan.MaxDays > 0 && counters.DaysSinceLastMaintenance is not null &&
                    plan.MaxDays <= counters.DaysSinceLastMaintenance);
        }

        /// <summary>
        /// Calls the given creator once for each pending order, passing the maintenance number,
        /// plan id, order DocEntry and user. The creator's result is not inspected, so only the
        /// absence of an exception counts as success.
        /// </summary>
        private async Task<int> CreateDocumentsAsync(
            IEnumerable<PendingOrder> pending,
            Func<int, string, int, string, Task<MaintenanceOrderDocumentResultDto>> create,
            string currentUser,
            List<string> errors)
        {
            int created = 0;

            // Materialising first evaluates every filter predicate before any document is created,
            // so the creations inside this loop cannot change which orders are selected.
            foreach (PendingOrder item in pending.ToList())
            {
                MaintenanceOrderDB order = item.Order;

                try
                {
                    await create(order.MaintenanceNumber, order.PlanId,
                        order.DocEntry, currentUser);
                    created++;
                }
                catch (Exception ex)
                {
                    // Clears tracked changes from the failed creation so they are not saved
                    // together with the next order's document.
                    beasContext.ChangeTracker.Clear();
                    errors.Add($"Maintenance order {order.DocEntry} " +
                        $"(plan {order.PlanId}): {ex.Message}");
                }
            }

            return created;
        }

        /// <summary>
        /// Plan and order are joined on the composite key of maintenance number and plan id.
        /// Ordering by DocEntry gives a stable processing order and a predictable order of error
        /// messages.
        /// </summary>
        private async Task<List<PendingOrder>> LoadOpenOrdersAsync()
        {
            // Open maintenance orders whose plan asks for at least one
            // automatically created document.
            return (await (
                    from order in beasContext.MaintenanceOrders.AsNoTracking()
                    join plan in beasContext.MaintenancePlans.AsNoTracking()
                        on new { order.MaintenanceNumber, order.PlanId }
                        equals new { plan.MaintenanceNumber, plan.PlanId }
                    where (order.Status == null || order.Status != ClosedOrderStatus) &&
                        (plan.WorkOrderCreateMode == CreateAutomatically ||
                            plan.ServiceCallCreateMode == CreateAutomatically ||
                            plan.ActivityCreateMode == CreateAutomatically ||
                            plan.InterruptionCreateMode == CreateAutomatically)
                    orderby order.DocEntry
                    select new { order, plan })
                .ToListAsync())
                .Select(x => new PendingOrder(x.order, x.plan))
                .ToList();
        }

        private async Task<Dictionary<int, HashSet<int>>> LoadHistoryTypesAsync(
            List<PendingOrder> openOrders)
        {
            // Skips the database round trip when there is nothing to look up.
            if (openOrders.Count == 0)
                return new Dictionary<int, HashSet<int>>();

            // Cast to int? so the list matches the nullable DocEntry column used in the Contains
            // filter below.
            List<int?> docEntries = openOrders
                .Select(x => (int?)x.Order.DocEntry)
                .Distinct()
                .ToList();

            List<(int DocEntry, int HistoryType)> rows = (await beasContext.MaintenanceHistories
                .AsNoTracking()
                .Where(x => x.DocEntry != null && docEntries.Contains(x.DocEntry) &&
                    x.HistoryType != null)
                .Select(x => new { DocEntry = x.DocEntry!.Value, HistoryType = x.HistoryType!.Value })
                .ToListAsync())
                .Select(r => (r.DocEntry, r.HistoryType))
                .ToList();

            // Duplicate history rows collapse into one set per order. Rows of types 3, 3 and 5 for
            // order 15 become 15 → {3, 5}.
            return rows
                .GroupBy(x => x.DocEntry)
                .ToDictionary(group => group.Key, group => group.Select(x => x.HistoryType).ToHashSet());
        }

        private static bool HasHistory(
            Dictionary<int, HashSet<int>> historyByOrder,
            MaintenanceOrderDB order,
            int historyType)
        {
            // An order with no history rows at all counts as not yet having any document of that
            // type.
            return historyByOrder.TryGetValue(order.DocEntry, out HashSet<int>? types)
                && types.Contains(historyType);
        }

        /// <summary>
        /// An order becomes due leadDays before its date, and a null lead is treated as 0. An order
        /// dated day 20 with 3 lead days is due from day 17. An order without a date is never due.
        /// </summary>
        private static bool IsDue(MaintenanceOrderDB order, int? leadDays, DateTime today)
        {
            return order.Date is not null &&
                order.Date.Value.Date.AddDays(-(leadDays ?? 0)) <= today;
        }

        /// <summary>
        /// Pairs each open order with its plan, so the filters in RunAsync can read the order's
        /// date and the plan's create modes and lead days together.
        /// </summary>
        private sealed record PendingOrder(MaintenanceOrderDB Order, MaintenancePlanDB Plan);
    }
}
