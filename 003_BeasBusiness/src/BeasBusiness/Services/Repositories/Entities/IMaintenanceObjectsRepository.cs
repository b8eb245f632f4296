/*
 * Exposes maintenance objects only as a composable query, with no write operations.
 */
using BeasBusiness.Models.Resource.MaintenanceObject;

using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IMaintenanceObjectsRepository
    {
        IQueryable<MaintenanceObjectDto> Get();
    }
}
