using System.Text.Json;
using BeasBusiness.Models.WorkOrder;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Work-order header, position and lifecycle operations; every method keys the order by its integer
/// DocEntry.
/// </summary>
public interface IWorkOrdersRepository
{
	IQueryable<WorkOrderDto> Get();

	/// <summary>
	/// Reads one Work Order with its positions, BOM and all lookup descriptions.
	/// Resolves below the wired provider chain (cache, registered entity source, direct OData,
	/// SBO-Common datasource) and returns null when no registered or seeded WorkOrders source can
	/// serve the row. Never throws for an unserved key.
	/// </summary>
	Task<WorkOrderDto?> GetByKeyAsync(int docEntry);

	/// <summary>
	/// Delivery dates on the positions are left untouched unless applyDeliveryDateToPositions is
	/// true; the result is nullable, so callers must handle a null return.
	/// </summary>
	Task<WorkOrderDto?> UpdateAsync(int docEntry, WorkOrderDto dto, string currentUser, bool applyDeliveryDateToPositions = false);

	/// <summary>
	/// Creates a Work Order from a draft Sales Order payload. Inserts the Work Order header
	/// and returns the new DocEntry.
	/// </summary>
	Task<int> CreateFromSalesOrder(JsonElement payload, CancellationToken ct = default);

	/// <summary>
	/// Creates a minimal Work Order header with the requested DocNum/DocEntry.
	/// Unlike manual create, this does not consume the magic-number counter.
	/// </summary>
	Task<int> CreateHeaderAsync(WorkOrderDto dto, string currentUser, CancellationToken ct = default);

	/// <summary>Returns the create-dialog defaults without consuming the magic number.</summary>
	Task<WorkOrderDto> GetCreateDefaultsAsync(CancellationToken ct = default);

	/// <summary>
	/// Writes the setup defaults and stamps currentUser as the actor.
	/// </summary>
	Task SeedSetupDefaultsAsync(string currentUser, CancellationToken ct = default);

	/// <summary>
	/// Check call that returns a report object; it pairs with CloseAsync and never closes the order
	/// itself.
	/// </summary>
	Task<WorkOrderCloseCheckDto> CanCloseAsync(int docEntry, CancellationToken ct = default);

	/// <summary>
	/// The force flag lets the caller close even when CanCloseAsync would object; the result is
	/// nullable.
	/// </summary>
	Task<WorkOrderDto?> CloseAsync(int docEntry, string currentUser, bool force = false, CancellationToken ct = default);

	/// <summary>
	/// Returns the DocEntry of the new copy, not the one of sourceDocEntry.
	/// </summary>
	Task<int> CopyAsync(int sourceDocEntry, string currentUser, CancellationToken ct = default);

	/// <summary>
	/// Check call that returns a report object; it pairs with DispatchAsync.
	/// </summary>
	Task<WorkOrderDispatchCheckDto> CanDispatchAsync(int docEntry, CancellationToken ct = default);

	Task<WorkOrderDispatchResultDto> DispatchAsync(int docEntry, string currentUser, CancellationToken ct = default);

	/// <summary>
	/// The bool result tells the caller whether anything was removed.
	/// </summary>
	Task<bool> RemoveFromCapacityPlanningAsync(int docEntry, CancellationToken ct = default);

	/// <summary>
	/// Removes an unreleased work order's capacity/route DATA when the owning sales order is blocked.
	/// Clears the work order's capacity bookings, .NET time bookings,
	/// reservations and its WoCapacityAssignments + WoOptimizationRuns, and resets its SuggestedStart/
	/// End. Does NOT touch DocumentStatus or DocLock.
	/// </summary>
	Task RemovePlanForBlockedOrderAsync(int docEntry, CancellationToken ct = default);

		/// <summary>
		/// Reads the next document number without setting it.
		/// </summary>
		Task<WorkOrderNextNumberDto> GetNextDocumentNumberAsync(CancellationToken ct = default);

		/// <summary>
		/// Sets the counter to the given number and returns the resulting state.
		/// </summary>
		Task<WorkOrderNextNumberDto> SetNextDocumentNumberAsync(int number, CancellationToken ct = default);
}
