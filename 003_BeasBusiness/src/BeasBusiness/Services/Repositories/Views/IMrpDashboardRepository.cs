/*
 * Declares the MRP dashboard reads. The scenario list takes no key, and the summary is keyed by
 * scenario id. The explanation is keyed by scenario id, item code and item version. Every call is
 * asynchronous and cancellable.
 */
using BeasBusiness.Models.Views.MrpDashboard;

namespace BeasBusiness.Services.Repositories.Views;

public interface IMrpDashboardRepository
{
    Task<List<MrpDashboardScenarioDto>> GetScenariosAsync(
        CancellationToken cancellationToken);

    Task<MrpDashboardSummaryDto> GetSummaryAsync(
        int scenarioId,
        CancellationToken cancellationToken);

    /// <summary>
    /// Klassifikations-Erklärung eines einzelnen Artikels im
    /// Planungslauf-Ergebnis.
    /// </summary>
    Task<MrpDashboardExplanationDto> GetExplanationAsync(
        int scenarioId,
        string itemCode,
        string itemVersion,
        CancellationToken cancellationToken);
}
