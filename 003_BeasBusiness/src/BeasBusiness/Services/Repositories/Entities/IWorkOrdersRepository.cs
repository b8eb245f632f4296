/*
 * Reads and updates work-order headers by docEntry and drives their lifecycle: creation from a raw
 * JSON sales-order payload or a header DTO, close, reopen, copy, calculation take-over, dispatch
 * and removal from capacity planning. Close and dispatch each have a separate check method,
 * CanCloseAsync and CanDispatchAsync, that returns a DTO for the same docEntry. The tree methods
 * look up statuses for many work orders per call.
 */
using System.Text.Json;
using BeasBusiness.Models.WorkOrder;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IWorkOrdersRepository
    {
        IQueryable<WorkOrderDto> Get();
        Task<WorkOrderDto> GetByKeyAsync(int docEntry);
        Task<WorkOrderDto> UpdateAsync(int docEntry, WorkOrderDto dto, string currentUser, bool applyDeliveryDateToPositions = false);
        /// <summary>
        /// Returns an int, not a WorkOrderDto; a caller that needs the full record reads it back,
        /// for example with GetByKeyAsync.
        /// </summary>
        Task<int> CreateFromSalesOrder(JsonElement payload, CancellationToken ct = default);
        Task<int> CreateHeaderAsync(WorkOrderDto dto, string currentUser, CancellationToken ct = default);
        Task<WorkOrderDto> GetCreateDefaultsAsync(CancellationToken ct = default);
        Task SeedSetupDefaultsAsync(string currentUser, CancellationToken ct = default);
        Task<WorkOrderCloseCheckDto> CanCloseAsync(int docEntry, CancellationToken ct = default);
        /// <summary>
        /// Pairs with CanCloseAsync for the same docEntry; force defaults to false.
        /// </summary>
        Task<WorkOrderDto> CloseAsync(int docEntry, string currentUser, bool force = false, CancellationToken ct = default);
        Task<WorkOrderDto> ReopenAsync(int docEntry, bool reopenPositions, string currentUser, CancellationToken ct = default);
        Task<int> CopyAsync(int sourceDocEntry, string currentUser, CancellationToken ct = default);
        Task<WorkOrderFromCalculationResultDto> TakeOverCalculationAsync(int docEntry, WorkOrderFromCalculationRequestDto request, string currentUser, CancellationToken ct = default);
        /// <summary>
        /// Keyed by a precalculationId rather than a docEntry, so it can be asked before
        /// TakeOverCalculationAsync is run against a work order.
        /// </summary>
        Task<List<WorkOrderFromCalculationMissingItemDto>> GetCalculationLinesWithoutItemCodeAsync(int precalculationId, CancellationToken ct = default);
        Task<WorkOrderDispatchCheckDto> CanDispatchAsync(int docEntry, CancellationToken ct = default);
        Task<WorkOrderDispatchResultDto> DispatchAsync(int docEntry, string currentUser, CancellationToken ct = default);
        Task<bool> RemoveFromCapacityPlanningAsync(int docEntry, CancellationToken ct = default);
        Task RemovePlanForBlockedOrderAsync(int docEntry, CancellationToken ct = default);
        Task<WorkOrderNextNumberDto> GetNextDocumentNumberAsync(CancellationToken ct = default);
        /// <summary>
        /// Returns the same WorkOrderNextNumberDto shape as the getter.
        /// </summary>
        Task<WorkOrderNextNumberDto> SetNextDocumentNumberAsync(int number, CancellationToken ct = default);
        /// <summary>
        /// Takes a whole collection of docEntries, so many tree nodes are resolved in one call.
        /// </summary>
        Task<List<WorkOrderTreePositionStatusDto>> GetTreePositionStatusesAsync(IReadOnlyCollection<int> docEntries, CancellationToken ct = default);
        Task<List<WorkOrderTreeMaterialStatusDto>> GetTreeMaterialStatusesAsync(WorkOrderTreeMaterialStatusRequest request, CancellationToken ct = default);
        Task<WorkOrderTreeSearchResult> SearchTreeAsync(WorkOrderTreeSearchRequest request, CancellationToken ct = default);
    }
}
