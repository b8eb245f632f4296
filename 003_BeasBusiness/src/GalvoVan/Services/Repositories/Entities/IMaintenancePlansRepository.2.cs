using GalvoVan.Models.Maintenance.MaintenancePlan;

namespace GalvoVan.Services.Repositories.Entities;

/// <summary>Repository for the maintenance plan manager (<c>@MAINT_CONF</c>).</summary>
public interface IMaintenancePlansRepository
{
    IQueryable<MaintenancePlanDto> Get();
}
