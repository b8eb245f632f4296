using BeasBusiness.Models.Calculation;

namespace BeasBusiness.Services.Repositories.Views;

public interface ICalculationRunRepository
{
    /// <summary>
    /// Runs the calculation for the query and returns a structured <see cref="CalculationRunResult"/>.
    /// </summary>
    Task<CalculationRunResult> CalculateAsync(CalculationRunQuery query, CancellationToken ct);

    /// <summary>
    /// Runs a batch calculation and returns the serialized result.
    /// </summary>
    Task<string> RunAsync(int batchCalculationId, CancellationToken ct);

    /// <summary>
    /// Calculation definition of an item.
    /// </summary>
    Task<CalculationDefinition> GetDefinitionAsync(string itemCode, CancellationToken ct);

    /// <summary>
    /// Settings for the calculation view.
    /// </summary>
    Task<CalculationSettings> GetSettingsAsync(CancellationToken ct);
}
