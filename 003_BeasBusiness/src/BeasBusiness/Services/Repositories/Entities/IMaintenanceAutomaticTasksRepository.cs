/*
 * Defines control of the maintenance automatic task: running it for the acting user, reading its
 * status, and registering it. Registration returns the same status type as GetStatusAsync.
 */
using BeasBusiness.Models.Maintenance.MaintenancePlan;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IMaintenanceAutomaticTasksRepository
    {
        Task<MaintenanceAutomaticTaskResultDto> RunAsync(string currentUser);

        Task<MaintenanceAutomaticTaskStatusDto> GetStatusAsync();

        // Registers the maintenance-processing automatic task in the scheduler.
        Task<MaintenanceAutomaticTaskStatusDto> RegisterAsync(string currentUser);
    }
}
