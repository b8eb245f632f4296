/*
 * Defines storage for internal maintenance records with the same shape as the external maintenance
 * contract: integer maintenance-number key, composable query, create and update taking the acting
 * user, delete by key and a per-record change-log list.
 */
using BeasBusiness.Models.Maintenance.InternalMaintenance;
using BeasBusiness.Models.ChangeLog;

using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IInternalMaintenancesRepository
    {
        IQueryable<InternalMaintenanceDto> Get();
        Task<InternalMaintenanceDto> GetByKeyAsync(int maintenanceNumber);
        Task<InternalMaintenanceDto> CreateAsync(InternalMaintenanceDto dto, string currentUser);
        Task<InternalMaintenanceDto> UpdateAsync(int maintenanceNumber, InternalMaintenanceDto dto, string currentUser);
        Task DeleteAsync(int maintenanceNumber);
        Task<List<ChangeLogEntryDto>> GetChangeLogAsync(int maintenanceNumber);
    }
}
