using BeasBusiness.Models.ExternalProduction;

namespace BeasBusiness.Services.Repositories.Views;

/// <summary>
/// Repository for the External Production workflow (asistencias MO). Reads counts of
/// InventoryGenEntries / InventoryPostings per (DocEntry, baseLine) and persists
/// Pending/Cancelled rows in USER_T409.
/// </summary>
public interface IExternalProductionRepository
{
	/// <summary>
	/// Counts goods receipts and postings per component line for the request.
	/// </summary>
	Task<ExternalProductionResult> LoadExternalProductionAsync(
		ExternalProductionRequest request,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// Persists an External Production Pending row (<c>baseType=202</c>) for the given
	/// production order component, writing into <c>USER_T409</c>. Validates the
	/// operation/component, rejects negative quantities and refuses cancelled orders.
	/// </summary>
	Task<ExternalProductionOrderResultDto> OrderAsync(
		int workOrderId,
		int workOrderPositionId,
		int operationId,
		ExternalProductionOrderRequest request,
		CancellationToken cancellationToken = default);
}
