using BeasBusiness.Models.Resource.MaintenanceObject;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for maintenance objects (<c>RES_EXTENSION</c> +
/// <c>RES_RES_EXTENSION</c>). Deliberately read-only – CRUD flows
/// via committed SLM.
/// </summary>
public interface IMaintenanceObjectsRepository
{
    /// <summary>
    /// Read-only here; creates and changes for maintenance objects go through SLM instead.
    /// </summary>
    IQueryable<MaintenanceObjectDto> Get();
}
