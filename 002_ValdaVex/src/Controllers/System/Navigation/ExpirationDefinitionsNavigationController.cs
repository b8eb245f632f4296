using BeasBusiness.Models.ExpirationDefinition;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigationscontroller für Laufzettel-Ablaufdefinitionen.
/// </summary>
[ApiController]
[Route("api/system/navigation/expiration-definitions")]
[Tags("Navigation")]
public class ExpirationDefinitionsNavigationController : BaseNavigationController<ExpirationDefinitionDto>
{
    /// <summary>
    /// Repository for workflow definitions; they are keyed by their string Code, so the route key
    /// needs no conversion.
    /// </summary>
    private readonly IExpirationDefinitionsRepository expirationDefinitionsService;

    /// <summary>
    /// Initialisiert eine neue Instanz der Klasse <see cref="ExpirationDefinitionsNavigationController"/>.
    /// </summary>
    /// <param name="expirationDefinitionsService">Der Service für die Verwaltung von Ablaufdefinitionen.</param>
    public ExpirationDefinitionsNavigationController(IExpirationDefinitionsRepository expirationDefinitionsService)
    {
        // Stored for GetQuery, the source of every first, last, previous and next lookup here.
        this.expirationDefinitionsService = expirationDefinitionsService;
    }

    /// <summary>
    /// Liefert die Datenquelle für die Navigation.
    /// </summary>
    protected override IQueryable<ExpirationDefinitionDto> GetQuery() => expirationDefinitionsService.Get();

    /// <summary>
    /// Definiert den Schlüsselselektor für die Entität.
    /// </summary>
    protected override Expression<Func<ExpirationDefinitionDto, string>> GetKeySelector() => (x) => x.Code;
}
