/*
 * Exposes first, last, previous and next lookup over internal maintenances by integer
 * MaintenanceNumber. ParseKey converts the query key to an int before the inherited endpoints
 * compare against it.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Maintenance.InternalMaintenance;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation API for InternalMaintenances entity
/// </summary>
[ApiController]
[Route("api/system/navigation/internal-maintenances")]
[Tags("Navigation")]
public class InternalMaintenancesNavigationController : BaseNavigationController<InternalMaintenanceDto, int>
{
    private readonly IInternalMaintenancesRepository _internalMaintenancesService;

    public InternalMaintenancesNavigationController(IInternalMaintenancesRepository internalMaintenancesService)
    {
        _internalMaintenancesService = internalMaintenancesService;
    }

    protected override IQueryable<InternalMaintenanceDto> GetQuery()
    {
        return _internalMaintenancesService.Get();
    }

    protected override Expression<Func<InternalMaintenanceDto, int>> GetKeySelector()
    {
        return x => x.MaintenanceNumber;
    }

    /// <summary>
    /// A key like "12" becomes 12, and next then returns the smallest number above 12. A
    /// non-numeric key makes int.Parse throw FormatException.
    /// </summary>
    protected override int ParseKey(string key) => int.Parse(key);
}
