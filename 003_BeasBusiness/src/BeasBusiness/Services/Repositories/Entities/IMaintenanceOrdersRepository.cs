/*
 * Defines storage for maintenance orders keyed by maintenanceNumber, planId and docEntry together,
 * with a composable query and create and update calls that take the acting user.
 */
using BeasBusiness.Models.Resource.MaintenanceOrder;

using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IMaintenanceOrdersRepository
    {
        IQueryable<MaintenanceOrderDto> Get();
        Task<MaintenanceOrderDto> GetByKeyAsync(int maintenanceNumber, string planId, int docEntry);
        Task<MaintenanceOrderDto> CreateAsync(MaintenanceOrderDto dto, string currentUser);
        Task<MaintenanceOrderDto> UpdateAsync(int maintenanceNumber, string planId, int docEntry, MaintenanceOrderDto dto, string currentUser);
        /// <summary>
        /// The optional wholeSeries flag defaults to false, so a call that omits it passes false.
        /// </summary>
        Task DeleteAsync(int maintenanceNumber, string planId, int docEntry, bool wholeSeries = false);
    }
}
