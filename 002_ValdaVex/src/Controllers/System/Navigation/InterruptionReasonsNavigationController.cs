using BeasBusiness.Models.InterruptionReason;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigationscontroller für Störgründe.
/// </summary>
[ApiController]
[Route("api/system/navigation/interruption-reasons")]
[Tags("Navigation")]
public class InterruptionReasonsNavigationController : BaseNavigationController<InterruptionReasonDto>
{
    /// <summary>
    /// Interruption reasons are keyed by ReasonId, a string, so the route key is passed through
    /// without parsing.
    /// </summary>
    private readonly IInterruptionReasonsRepository interruptionReasonsService;

    /// <summary>
    /// Initialisiert eine neue Instanz der Klasse <see cref="InterruptionReasonsNavigationController"/>.
    /// </summary>
    /// <param name="interruptionReasonsService">Der Service für die Verwaltung von Störgründen.</param>
    public InterruptionReasonsNavigationController(IInterruptionReasonsRepository interruptionReasonsService)
    {
        // Stored for GetQuery, the only data source the base class navigates over.
        this.interruptionReasonsService = interruptionReasonsService;
    }

    /// <summary>
    /// Liefert die Datenquelle für die Navigation.
    /// </summary>
    protected override IQueryable<InterruptionReasonDto> GetQuery() => interruptionReasonsService.Get();

    /// <summary>
    /// Definiert den Schlüsselselektor für die Entität.
    /// </summary>
    protected override Expression<Func<InterruptionReasonDto, string>> GetKeySelector() => (x) => x.ReasonId;
}
