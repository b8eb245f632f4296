using BeasBusiness.Models.Views.MrpResourceUtilization;

namespace BeasBusiness.Services.Repositories.Views;

/// <summary>
/// Resource load for a scenario, summary and daily breakdown.
/// </summary>
public interface IMrpResourceUtilizationsRepository
{
    Task<IReadOnlyList<MrpResourceUtilizationDto>> GetAsync(int scenarioId, CancellationToken cancellationToken);

    /// <summary>
    /// Tagesauflösung für das Drill-down einer Ressource, im Zeitraum [from;to].
    /// </summary>
    Task<IReadOnlyList<MrpResourceUtilizationDayDto>> GetDaysAsync(
        int scenarioId,
        string resourceCode,
        DateTime from,
        DateTime to,
        CancellationToken cancellationToken);
}
