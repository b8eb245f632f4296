using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.Maintenance.InternalMaintenance;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigationscontroller für Interne Instandhaltungen.
/// </summary>
[ApiController]
[Route("api/system/navigation/internal-maintenances")]
[Tags("Navigation")]
public class InternalMaintenancesNavigationController : BaseNavigationController<InternalMaintenanceDto, int>
{
    /// <summary>
    /// Internal maintenances are keyed by the int MaintenanceNumber; ParseKey converts the route
    /// string, and int.Parse throws on non-numeric or out-of-range input.
    /// </summary>
    private readonly IInternalMaintenancesRepository internalMaintenancesService;

    /// <summary>
    /// Initialisiert eine neue Instanz der Klasse <see cref="InternalMaintenancesNavigationController"/>.
    /// </summary>
    /// <param name="internalMaintenancesService">Der Service für die Verwaltung von Internen Instandhaltungen.</param>
    public InternalMaintenancesNavigationController(IInternalMaintenancesRepository internalMaintenancesService)
    {
        // Stored for GetQuery; the base class combines it with the MaintenanceNumber selector and
        // the parsed key.
        this.internalMaintenancesService = internalMaintenancesService;
    }

    /// <summary>
    /// Liefert die Datenquelle für die Navigation.
    /// </summary>
    protected override IQueryable<InternalMaintenanceDto> GetQuery() => internalMaintenancesService.Get();

    /// <summary>
    /// Definiert den Schlüsselselektor für die Entität.
    /// </summary>
    protected override Expression<Func<InternalMaintenanceDto, int>> GetKeySelector() => (x) => x.MaintenanceNumber;

    /// <summary>
    /// Wandelt den ankommenden String-Schlüssel in einen Integer um.
    /// </summary>
    /// <param name="key">Der Schlüssel als String.</param>
    /// <returns>Der Schlüssel als Integer.</returns>
    protected override int ParseKey(string key) => int.Parse(key);
}
