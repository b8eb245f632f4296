using BeasBusiness.Models.Maintenance.MaintenanceStatus;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoint for maintenance statuses
/// </summary>
[ApiController]
[Route("api/system/navigation/maintenance-statuses")]
[Tags("Navigation")]
public class MaintenanceStatusesNavigationController : BaseNavigationController<MaintenanceStatusDto>
{
    /// <summary>
    /// This controller only supplies the query and the string StatusId key. The base class performs
    /// the first, last, previous and next lookups.
    /// </summary>
    private readonly IMaintenanceStatusesRepository maintenanceStatusesService;

    /// <summary>
    /// Initializes a new instance of the <see cref="MaintenanceStatusesNavigationController"/> class.
    /// </summary>
    /// <param name="maintenanceStatusesService">The maintenance statuses service.</param>
    public MaintenanceStatusesNavigationController(IMaintenanceStatusesRepository maintenanceStatusesService)
    {
        this.maintenanceStatusesService = maintenanceStatusesService;
    }

    /// <inheritdoc/>
    protected override IQueryable<MaintenanceStatusDto> GetQuery() => this.maintenanceStatusesService.Get();

    /// <inheritdoc/>
    protected override global::System.Linq.Expressions.Expression<Func<MaintenanceStatusDto, string>> GetKeySelector() => x => x.StatusId;
}
