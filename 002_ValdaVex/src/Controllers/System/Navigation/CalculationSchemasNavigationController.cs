using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigationscontroller für Kalkulationsschemas.
/// </summary>
[ApiController]
[Route("api/system/navigation/calculation-schemas")]
[Tags("Navigation")]
public class CalculationSchemasNavigationController : BaseNavigationController<CalculationSchemaDto>
{
    /// <summary>
    /// Repository whose Get() query the base class pages through; records are keyed by Code as a
    /// string, so no key parsing override is needed.
    /// </summary>
    private readonly ICalculationSchemasRepository calculationSchemasService;

    /// <summary>
    /// Initialisiert eine neue Instanz der Klasse <see cref="CalculationSchemasNavigationController"/>.
    /// </summary>
    /// <param name="calculationSchemasService">Der Service für die Verwaltung von Kalkulationsschemas.</param>
    public CalculationSchemasNavigationController(ICalculationSchemasRepository calculationSchemasService)
    {
        // Stored once per request; every navigation call in the base class reads from this single
        // repository query.
        this.calculationSchemasService = calculationSchemasService;
    }

    /// <summary>
    /// Liefert die Datenquelle für die Navigation.
    /// </summary>
    protected override IQueryable<CalculationSchemaDto> GetQuery() => calculationSchemasService.Get();

    /// <summary>
    /// Definiert den Schlüsselselektor für die Entität.
    /// </summary>
    protected override Expression<Func<CalculationSchemaDto, string>> GetKeySelector() => (x) => x.Code;
}
