/*
 * Defines storage for external maintenance records keyed by an integer maintenance number: a
 * composable query, create and update calls that take the acting user, delete by key, and a
 * change-log lookup that returns the list of change entries for one maintenance number.
 */
using BeasBusiness.Models.Maintenance.ExternalMaintenance;
using BeasBusiness.Models.ChangeLog;

using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IExternalMaintenancesRepository
    {
        IQueryable<ExternalMaintenanceDto> Get();
        Task<ExternalMaintenanceDto> GetByKeyAsync(int maintenanceNumber);
        Task<ExternalMaintenanceDto> CreateAsync(ExternalMaintenanceDto dto, string currentUser);
        Task<ExternalMaintenanceDto> UpdateAsync(int maintenanceNumber, ExternalMaintenanceDto dto, string currentUser);
        Task DeleteAsync(int maintenanceNumber);
        Task<List<ChangeLogEntryDto>> GetChangeLogAsync(int maintenanceNumber);
    }
}
