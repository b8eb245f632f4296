using BeasBusiness.Models.AvailableToPromise;

namespace BeasBusiness.Services.Repositories.Views;

/// <summary>
/// Available-to-promise analysis.
/// </summary>
public interface IAvailableToPromiseRepository
{
    /// <summary>
    /// Entire analysis as one JSON document; null when there is no result.
    /// </summary>
    Task<string?> GetAnalysisAsync(AvailableToPromiseQuery query, CancellationToken ct);
    /// <summary>
    /// Whether the analysis counts working days only.
    /// </summary>
    Task<bool> GetOnlyWorkingDaysAsync(CancellationToken ct);
}
