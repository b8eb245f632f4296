using BeasBusiness.Models.Complaint;
using BeasBusiness.Services.Repositories.Entities;
using System.Globalization;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigationscontroller für Beanstandungen.
/// </summary>
[ApiController]
[Route("api/system/navigation/complaints")]
[Tags("Navigation")]
public class ComplaintsNavigationController : BaseNavigationController<ComplaintDto, int>
{
    /// <summary>
    /// Complaints are keyed by an int Id, so the route string goes through ParseKey; a non-numeric
    /// or out-of-range key makes int.Parse throw.
    /// </summary>
    private readonly IComplaintsRepository complaintsService;

    /// <summary>
    /// Initialisiert eine neue Instanz der Klasse <see cref="ComplaintsNavigationController"/>.
    /// </summary>
    /// <param name="complaintsService">Der Service für die Verwaltung von Beanstandungen.</param>
    public ComplaintsNavigationController(IComplaintsRepository complaintsService)
    {
        // Stored for GetQuery, the single data source the base class navigates over.
        this.complaintsService = complaintsService;
    }

    /// <summary>
    /// Liefert die Datenquelle für die Navigation.
    /// </summary>
    protected override IQueryable<ComplaintDto> GetQuery() => complaintsService.Get();

    /// <summary>
    /// Definiert den Schlüsselselektor für die Entität.
    /// </summary>
    protected override Expression<Func<ComplaintDto, int>> GetKeySelector() => (x) => x.Id;

    /// <summary>
    /// Konvertiert einen String aus der URL-Route in den Schlüssel.
    /// </summary>
    protected override int ParseKey(string key) => int.Parse(key, CultureInfo.InvariantCulture);
}
