using BeasBusiness.Models.Calculation;

namespace BeasBusiness.Services.Repositories.Views;

/// <summary>
/// Per-item material calculation run (RM and subassemblies). Mirrors the delivered MP
/// (jsonSqlResults) singleton contract ONLY: the DataService provider options, the
/// ambient scope and the no-Data-schema blast-radius bypass are copied literally from the
/// delivered MP runner DI (BeasServices.cs) — NOT routed through the *Any/multi-backend
/// providers, which would break this singleton read and silently change the N=1 call count.
/// The BEAS.* grouping stays inside usp_Calculation_Material_Requirements_v1;
/// this wiring reads the existing seam and forwards batchCalculationId unchanged. The
/// jsonSqlResults fetch and its JObject→C#-record deserialization build ONLY behind
/// <c>BEAS:CalculationMaterialRequirementRunner:UseNativeJson=true</c> (default off)
/// — the daemon's MarkStaleBatchesAsync is the first native-JSON
/// consumer and shares this exact work unit; the cockpit calculationBatchCalculationIds
/// lookup stays on the delivered /Data inline read.
/// </summary>
public interface ICalculationRunRepository
{
	/// <summary>
	/// Runs the calculation for the query and returns a typed result.
	/// </summary>
	Task<CalculationRunResult> CalculateAsync(CalculationRunQuery query, CancellationToken ct);

	/// <summary>
	/// Returns the raw JSON payload for an existing batch ID.
	/// </summary>
	Task<string> RunAsync(int batchCalculationId, CancellationToken ct);

	/// <summary>
	/// Calculation definition for a single item code.
	/// </summary>
	Task<CalculationDefinition> GetDefinitionAsync(string itemCode, CancellationToken ct);

	/// <summary>
	/// Global calculation settings.
	/// </summary>
	Task<CalculationSettings> GetSettingsAsync(CancellationToken ct);
}
