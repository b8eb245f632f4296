/*
 * Defines read access to maintenance history: a composable query, plus three list lookups (service
 * calls, activities, interruptions) that each take the same maintenanceNumber and planId pair.
 * Interruptions come back as resource downtime DTOs rather than a history-specific type.
 */
using BeasBusiness.Models.Maintenance.MaintenanceHistory;
using BeasBusiness.Models.Resource.ResourceDowntime;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IMaintenanceHistoriesRepository
    {
        IQueryable<MaintenanceHistoryDto> Get();

        Task<List<MaintenanceServiceCallDto>> GetServiceCallsAsync(
            int maintenanceNumber,
            string planId
        );

        Task<List<MaintenanceActivityDto>> GetActivitiesAsync(
            int maintenanceNumber,
            string planId
        );

        Task<List<ResourceDowntimeDto>> GetInterruptionsAsync(
            int maintenanceNumber,
            string planId
        );
    }
}
