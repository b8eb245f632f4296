/*
 * Reads the maintenance history of one maintenance number, optionally narrowed to one plan, and
 * turns it into DTOs. Service calls and activities come from history rows of one history type,
 * each joined to its source document, while interruptions are resource downtimes tied to the
 * maintenance orders of that number. EventsOfType gives the shared history filter, and
 * InterruptionsOfOrders serves GetInterruptionsAsync. Every query reads without tracking, and
 * results are sorted newest first on the server.
 */
using LinqKit;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Maintenance;
using BeasBusiness.Models.Maintenance.MaintenanceHistory;
using BeasBusiness.Models.Resource.MaintenanceOrder;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Maintenance.MaintenanceHistories
{
    public class MaintenanceHistoriesService : IMaintenanceHistoriesRepository
    {
        /// <summary>
        /// Left join on the composite key: history rows with no matching plan still appear and
        /// reach the mapper with a null plan. The cast to string? makes both anonymous key types
        /// match. AsExpandable lets the mapper's Invoke be inlined into SQL.
        /// </summary>
        public IQueryable<MaintenanceHistoryDto> Get() => from h in beasContext.MaintenanceHistories.AsNoTracking().AsExpandable() join p in beasContext.MaintenancePlans.AsNoTracking() on new { h.MaintenanceNumber, h.PlanId } equals new { p.MaintenanceNumber, PlanId = (string?)p.PlanId } into plans from plan in plans.DefaultIfEmpty() select global::BeasBusiness.Mappings.Entities.Maintenance.MaintenanceHistoryMapper.FromDbToDto.Invoke(h, plan);
        /// <summary>
        /// BaseType value identifying maintenance interruptions among
        /// resource downtimes.
        /// </summary>
        private const string MaintenanceInterruptionBaseType = "mtc";

        private readonly BeasDbContext beasContext;
        private readonly IResourceDowntimesRepository downtimes;

        public MaintenanceHistoriesService(BeasDbContext beasContext,
                                           IResourceDowntimesRepository downtimes)
        {
            this.beasContext = beasContext;
            this.downtimes = downtimes;
        }

        /// <summary>
        /// The join to ServiceCalls is inner, so a history row whose DocumentNumber matches no call
        /// is dropped. Status is left-joined, so a call with an unknown status still comes back
        /// with a null status row.
        /// </summary>
        public async Task<List<MaintenanceServiceCallDto>> GetServiceCallsAsync(
            int maintenanceNumber,
            string planId)
        {
            // The history row's DocumentNumber is the SAP service call number; newest call first,
            // the call number breaks ties so rows with equal dates always come back in the same order.
            return await EventsOfType(
                    maintenanceNumber,
                    planId,
                    MaintenanceHistoryTypes.ServiceCallCreated)
                .AsExpandable()
                .Join(beasContext.ServiceCalls.AsNoTracking(), x => x.DocumentNumber, c => c.CallId, (x, c) => new { x, c })
                .GroupJoin(beasContext.ServiceCallStatuses.AsNoTracking(), xc => xc.c.Status, st => st.StatusId, (xc, st) => new { xc.x, xc.c, st })
                .SelectMany(g => g.st.DefaultIfEmpty(), (g, st) => MaintenanceHistoryMapper.ToServiceCallDto.Invoke(g.x, g.c, st))
                .OrderByDescending(x => x.CreateDate)
                .ThenByDescending(x => x.CallId)
                .ToListAsync();
        }

        /// <summary>
        /// Activities are inner-joined on ClgCode, so unmatched history rows are dropped. The
        /// business partner and activity type are left joins and may reach the mapper as null. Rows
        /// are sorted by date, then time, then code, all descending, so the order is repeatable.
        /// </summary>
        public async Task<List<MaintenanceActivityDto>> GetActivitiesAsync(
            int maintenanceNumber,
            string planId)
        {
            return await EventsOfType(
                    maintenanceNumber,
                    planId,
                    MaintenanceHistoryTypes.ActivityCreated)
                .AsExpandable()
                .Join(beasContext.Activities.AsNoTracking(), x => x.DocumentNumber, a => a.ClgCode, (x, a) => new { x, a })
                .GroupJoin(beasContext.BusinessPartners.AsNoTracking(), xa => xa.a.CardCode, p => p.CardCode, (xa, p) => new { xa.x, xa.a, p })
                .SelectMany(g => g.p.DefaultIfEmpty(), (g, p) => new { g.x, g.a, p })
                .GroupJoin(beasContext.ActivityTypes.AsNoTracking(), xap => xap.a.ContactType, t => t.Code, (xap, t) => new { xap.x, xap.a, xap.p, t })
                .SelectMany(g => g.t.DefaultIfEmpty(), (g, t) => MaintenanceHistoryMapper.ToActivityDto.Invoke(g.x, g.a, g.p, t))
                .OrderByDescending(x => x.ContactDate)
                .ThenByDescending(x => x.ContactTime)
                .ThenByDescending(x => x.ActivityCode)
                .ToListAsync();
        }

        public async Task<List<ResourceDowntimeDto>> GetInterruptionsAsync(
            int maintenanceNumber,
            string planId)
        {
            // This stays an unexecuted query, so the order doc entries reach InterruptionsOfOrders
            // as a subquery and are not loaded into memory.
            var orders = beasContext.MaintenanceOrders
                .AsNoTracking()
                .Where(x => x.MaintenanceNumber == maintenanceNumber);

            // A null, empty or whitespace planId means no plan filter, so orders of every plan
            // under the maintenance number are included.
            if (!string.IsNullOrWhiteSpace(planId))
            {
                orders = orders.Where(x => x.PlanId == planId);
            }

            return await InterruptionsOfOrders(
                    orders.Select(x => (int?)x.DocEntry))
                .ToListAsync();
        }

        /// <summary>
        /// Interruptions reported on the given service orders, most recent first.
        /// Matched on BaseType plus the order doc entry in BaseDocumentNumber.
        /// </summary>
        internal IQueryable<ResourceDowntimeDto> InterruptionsOfOrders(
            IQueryable<int?> orderDocEntries)
        {
            // BaseType is null-coalesced and trimmed, so a padded value such as "mtc  " still
            // matches, while a null BaseType becomes empty and never matches.
            return downtimes.Get()
                .Where(x => (x.BaseType ?? string.Empty).Trim() == MaintenanceInterruptionBaseType
                         && orderDocEntries.Contains(x.BaseDocumentNumber))
                .OrderByDescending(x => x.DateFrom)
                .ThenByDescending(x => x.InternalNumber);
        }

        /// <summary>
        /// Returns a composable query of history rows with the given maintenance number and type,
        /// which callers join further before running it.
        /// </summary>
        private IQueryable<MaintenanceHistoryDB> EventsOfType(
            int maintenanceNumber,
            string planId,
            int historyType)
        {
            var query = beasContext.MaintenanceHistories
                .AsNoTracking()
                .Where(x => x.MaintenanceNumber == maintenanceNumber
                         && x.HistoryType == historyType);

            // As in GetInterruptionsAsync, a blank planId keeps the rows of all plans.
            if (!string.IsNullOrWhiteSpace(planId))
            {
                query = query.Where(x => x.PlanId == planId);
            }

            return query;
        }
    }
}
