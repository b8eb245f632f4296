/*
 * Reads and changes the routing rows of a work-order position; each row is keyed by docEntry,
 * lineNumber and posId, and every write takes the acting user.
 */
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IWorkOrderRoutingsRepository
    {
        IQueryable<WorkOrderRoutingDto> Get();
        Task<WorkOrderRoutingDto> GetByKeyAsync(int docEntry, int lineNumber, int posId);
        Task<IReadOnlyList<WorkOrderOperationPlannedTimeDto>> GetPlannedTimesAsync(int docEntry, int lineNumber, CancellationToken ct = default);
        Task<WorkOrderRoutingDto> CreateAsync(WorkOrderRoutingDto dto, string currentUser);
        Task<WorkOrderRoutingDto> UpdateAsync(int docEntry, int lineNumber, int posId, WorkOrderRoutingDto dto, string currentUser);
        Task DeleteAsync(int docEntry, int lineNumber, int posId, string currentUser);
        /// <summary>
        /// Keyed by the position alone, without posId, so it acts on the routing rows of a whole
        /// position at once.
        /// </summary>
        Task RenumberAsync(int docEntry, int lineNumber, string currentUser);
    }
}
