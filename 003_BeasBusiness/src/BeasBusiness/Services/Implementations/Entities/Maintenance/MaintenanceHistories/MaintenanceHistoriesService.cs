using LinqKit;
using BeasBusiness.Data;
using BeasBusiness.Models.Maintenance.MaintenanceHistory;
using BeasBusiness.Models.Resource.MaintenanceOrder;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Maintenance.MaintenanceHistories
{
    /// <summary>
    /// This service reads maintenance history for one piece of equipment. All queries are read-only
    /// and use AsNoTracking.
    /// </summary>
    public class MaintenanceHistoriesService : IMaintenanceHistoriesRepository
    {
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

        public async Task<List<MaintenanceServiceCallDto>> GetServiceCallsAsync(
            int maintenanceNumber,
            string planId)
        {
            // Dates and times are stored in separate columns, so ordering uses the date first and
            // then the time. InternalNumber breaks ties, so rows with equal timestamps always come
            // back in the same order.
            return await EventsOfType(
                    maintenanceNumber,
                    planId,
                    MaintenanceHistoryType.ServiceCall)
                .Select(x => new MaintenanceServiceCallDto
                {
                    InternalNumber = x.InternalNumber,
                    MaintenanceNumber = x.MaintenanceNumber,
                    DocumentNumber = x.DocumentNumber,
                    PlanId = x.PlanId,
                    DocumentNumberLink = x.DocumentNumberLink,
                    DocumentType = x.DocumentType,
                    CreationDate = x.CreationDate,
                    CreationTime = x.CreationTime,
                    DueDate = x.DueDate,
                    DueTime = x.DueTime,
                    CloseDate = x.CloseDate,
                    CloseTime = x.CloseTime,
                    UpdateDate = x.UpdateDate,
                    UpdateTime = x.UpdateTime,
                    Notes = x.Notes,
                    Status = x.Status
                })
                .OrderByDescending(x => x.CreationDate)
                .ThenByDescending(x => x.CreationTime)
                .ThenByDescending(x => x.InternalNumber)
                .ToListAsync();
        }

        public async Task<List<MaintenanceActivityDto>> GetActivitiesAsync(
            int maintenanceNumber,
            string planId)
        {
            return await EventsOfType(
                    maintenanceNumber,
                    planId,
                    MaintenanceHistoryType.Activity)
                .Select(x => new MaintenanceActivityDto
                {
                    InternalNumber = x.InternalNumber,
                    MaintenanceNumber = x.MaintenanceNumber,
                    DocumentNumber = x.DocumentNumber,
                    PlanId = x.PlanId,
                    DocumentNumberLink = x.DocumentNumberLink,
                    DocumentType = x.DocumentType,
                    CreationDate = x.CreationDate,
                    CreationTime = x.CreationTime,
                    DueDate = x.DueDate,
                    DueTime = x.DueTime,
                    CloseDate = x.CloseDate,
                    CloseTime = x.CloseTime,
                    UpdateDate = x.UpdateDate,
                    UpdateTime = x.UpdateTime,
                    Notes = x.Notes,
                    Status = x.Status
                })
                .OrderByDescending(x => x.CreationDate)
                .ThenByDescending(x => x.CreationTime)
                .ThenByDescending(x => x.InternalNumber)
                .ToListAsync();
        }

        public async Task<List<ResourceDowntimeDto>> GetInterruptionsAsync(
            int maintenanceNumber,
            string planId)
        {
            var orders = beasContext.MaintenanceOrders
                .AsNoTracking()
                .Where(x => x.MaintenanceNumber == maintenanceNumber);

            // A null, empty or whitespace plan id means no plan filter, so the history covers
            // every plan of this equipment. The same rule applies in EventsOfType, so
            // interruptions and events stay in step.
            if (!string.IsNullOrWhiteSpace(planId))
            {
                orders = orders.Where(x => x.PlanId == planId);
            }

            // Orders with no matching downtime give an empty list, not an error. An unknown
            // maintenance number also yields an empty list.
            return await InterruptionsOfOrders(
                    orders.Select(x => x.DocEntry))
                .ToListAsync();
        }

        /// <summary>
        /// Interruptions reported on the given service orders, most recent first.
        /// Matched on BaseType plus the order doc entry in BaseDocumentNumber.
        /// </summary>
        internal IQueryable<ResourceDowntimeDto> InterruptionsOfOrders(
            IQueryable<int?> orderDocEntries)
        {
            // BaseType is compared after trimming, with null read as empty, so a padded value such
            // as "mtc  " still matches and a null BaseType never does. The doc entry list stays a
            // query, so the filter should run as one database query with a subquery rather than
            // loading the orders first.
            return downtimes.Get()
                .Where(x => (x.BaseType ?? string.Empty).Trim() == MaintenanceInterruptionBaseType
                         && orderDocEntries.Contains(x.BaseDocumentNumber))
                .OrderByDescending(x => x.DateFrom)
                .ThenByDescending(x => x.InternalNumber);
        }

        /// <summary>
        /// This is a shared filter for service calls and activities, which live in one table and
        /// differ only by HistoryType. The query stays untracked and unordered; callers project it
        /// and choose the order.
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

            if (!string.IsNullOrWhiteSpace(planId))
            {
                query = query.Where(x => x.PlanId == planId);
            }

            return query;
        }
    }
}
