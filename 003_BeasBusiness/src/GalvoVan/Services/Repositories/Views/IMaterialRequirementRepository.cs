using BeasBusiness.Models.MaterialRequirement;

namespace BeasBusiness.Services.Repositories.Views;

/// <summary>
/// Read repository for the material-requirement analysis (<c>MATERIAL_REQUIREMENT_V2</c>).
/// Executes BEAS.<c>usp_MaterialRequirement_Analysis_V1</c> over the shared, host-by-host
/// connected <c>ISqlJsonService</c> singleton — the identical transport as Api/Production/API.js,
/// NOT the multi-backend path — and projects the JSON envelope to typed rows in one
/// server-side pass. Behind the provider's source-level ambient filter: stage only.
/// </summary>
public interface IMaterialRequirementRepository
{
	/// <summary>
	/// Executes the analysis for the request's family row and returns the typed projection:
	/// parent lines (one row per family work order, the per-OF rows Production.js renders), the
	/// child plannable lines with dependency provenance, the independently deduplicatable
	/// unique-item meta (OITM/OITB only, nearest order/due date), byte counters and server timing.
	/// </summary>
	Task<MaterialRequirementResult> LoadMaterialRequirementsAsync(
		MaterialRequirementRequest request,
		CancellationToken cancellationToken = default);
}
