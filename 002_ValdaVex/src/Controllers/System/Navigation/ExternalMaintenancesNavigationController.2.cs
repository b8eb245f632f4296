/*
 * Exposes first, last, previous and next lookup over external maintenances by integer
 * MaintenanceNumber. ParseKey turns the key string from the query into an int, so the inherited
 * endpoints compare numbers, not text.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Maintenance.ExternalMaintenance;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation API for ExternalMaintenances entity
/// </summary>
[ApiController]
[Route("api/system/navigation/external-maintenances")]
[Tags("Navigation")]
public class ExternalMaintenancesNavigationController : BaseNavigationController<ExternalMaintenanceDto, int>
{
    private readonly IExternalMaintenancesRepository _externalMaintenancesService;

    public ExternalMaintenancesNavigationController(IExternalMaintenancesRepository externalMaintenancesService)
    {
        _externalMaintenancesService = externalMaintenancesService;
    }

    protected override IQueryable<ExternalMaintenanceDto> GetQuery()
    {
        return _externalMaintenancesService.Get();
    }

    protected override Expression<Func<ExternalMaintenanceDto, int>> GetKeySelector()
    {
        return x => x.MaintenanceNumber;
    }

    /// <summary>
    /// Numeric parsing keeps the order numeric. With numbers 2, 9 and 10, previous of "10" returns
    /// 9, whereas a text comparison would put "9" after "10".
    /// </summary>
    protected override int ParseKey(string key) => int.Parse(key);
}
