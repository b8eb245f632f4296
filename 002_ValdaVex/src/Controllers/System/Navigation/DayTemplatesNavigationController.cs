using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigationscontroller für Tagesmustervorlagen.
/// </summary>
[ApiController]
[Route("api/system/navigation/day-templates")]
[Tags("Navigation")]
public class DayTemplatesNavigationController : BaseNavigationController<DayTemplateDto>
{
    /// <summary>
    /// Day templates are keyed by TagmusterId, not by a Code property, and the key stays a string.
    /// </summary>
    private readonly IDayTemplatesRepository dayTemplatesService;

    /// <summary>
    /// Initialisiert eine neue Instanz der Klasse <see cref="DayTemplatesNavigationController"/>.
    /// </summary>
    /// <param name="dayTemplatesService">Der Service für die Verwaltung von Tagesmustervorlagen.</param>
    public DayTemplatesNavigationController(IDayTemplatesRepository dayTemplatesService)
    {
        // Stored for GetQuery; the base class sees only this query and the TagmusterId selector.
        this.dayTemplatesService = dayTemplatesService;
    }

    /// <summary>
    /// Liefert die Datenquelle für die Navigation.
    /// </summary>
    protected override IQueryable<DayTemplateDto> GetQuery() => dayTemplatesService.Get();

    /// <summary>
    /// Definiert den Schlüsselselektor für die Entität.
    /// </summary>
    protected override Expression<Func<DayTemplateDto, string>> GetKeySelector() => (x) => x.TagmusterId;
}
