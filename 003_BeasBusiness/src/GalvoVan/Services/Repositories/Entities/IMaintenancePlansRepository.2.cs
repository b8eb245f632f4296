using BeasBusiness.Models.Maintenance.MaintenancePlan;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>Repository for the maintenance plan manager (<c>@MAINT_CONF</c>).</summary>
public interface IMaintenancePlansRepository
{
    IQueryable<MaintenancePlanDto> Get();
}
