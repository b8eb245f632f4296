using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.Maintenance.ExternalMaintenance;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigationscontroller für Externe Instandhaltungen.
/// </summary>
[ApiController]
[Route("api/system/navigation/external-maintenances")]
[Tags("Navigation")]
public class ExternalMaintenancesNavigationController : BaseNavigationController<ExternalMaintenanceDto, int>
{
    /// <summary>
    /// External maintenances are keyed by the int MaintenanceNumber; ParseKey turns the route
    /// string into that int, and int.Parse throws on text that is not a number or is outside the
    /// Int32 range.
    /// </summary>
    private readonly IExternalMaintenancesRepository externalMaintenancesService;

    /// <summary>
    /// Initialisiert eine neue Instanz der Klasse <see cref="ExternalMaintenancesNavigationController"/>.
    /// </summary>
    /// <param name="externalMaintenancesService">Der Service für die Verwaltung von Externen Instandhaltungen.</param>
    public ExternalMaintenancesNavigationController(IExternalMaintenancesRepository externalMaintenancesService)
    {
        // Stored for GetQuery; the base class combines it with the MaintenanceNumber selector and
        // the parsed key.
        this.externalMaintenancesService = externalMaintenancesService;
    }

    /// <summary>
    /// Liefert die Datenquelle für die Navigation.
    /// </summary>
    protected override IQueryable<ExternalMaintenanceDto> GetQuery() => externalMaintenancesService.Get();

    /// <summary>
    /// Definiert den Schlüsselselektor für die Entität.
    /// </summary>
    protected override Expression<Func<ExternalMaintenanceDto, int>> GetKeySelector() => (x) => x.MaintenanceNumber;

    /// <summary>
    /// Wandelt den ankommenden String-Schlüssel in einen Integer um.
    /// </summary>
    /// <param name="key">Der Schlüssel als String.</param>
    /// <returns>Der Schlüssel als Integer.</returns>
    protected override int ParseKey(string key) => int.Parse(key);
}
