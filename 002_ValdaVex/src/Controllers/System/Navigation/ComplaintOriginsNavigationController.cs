using BeasBusiness.Models.ComplaintOrigin;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigationscontroller für Beanstandungsherkünften.
/// </summary>
[ApiController]
[Route("api/system/navigation/complaint-origins")]
[Tags("Navigation")]
public class ComplaintOriginsNavigationController : BaseNavigationController<ComplaintOriginDto>
{
    /// <summary>
    /// Repository whose Get() query feeds navigation; origins are keyed by their string Code, so
    /// the route key is used unparsed.
    /// </summary>
    private readonly IComplaintOriginsRepository complaintOriginsService;

    /// <summary>
    /// Initialisiert eine neue Instanz der Klasse <see cref="ComplaintOriginsNavigationController"/>.
    /// </summary>
    /// <param name="complaintOriginsService">Der Service für die Verwaltung von Beanstandungsherkünften.</param>
    public ComplaintOriginsNavigationController(IComplaintOriginsRepository complaintOriginsService)
    {
        // Stored for GetQuery, which the base class calls for each navigation request.
        this.complaintOriginsService = complaintOriginsService;
    }

    /// <summary>
    /// Liefert die Datenquelle für die Navigation.
    /// </summary>
    protected override IQueryable<ComplaintOriginDto> GetQuery() => complaintOriginsService.Get();

    /// <summary>
    /// Definiert den Schlüsselselektor für die Entität.
    /// </summary>
    protected override Expression<Func<ComplaintOriginDto, string>> GetKeySelector() => (x) => x.Code;
}
