/*
 * Reads and maintains work-order status rows keyed by a string statusId; create and update take
 * the acting user, while delete takes none.
 */
using BeasBusiness.Models.WorkOrder.WorkOrderStatus;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IWorkOrderStatusesRepository
    {
        IQueryable<WorkOrderStatusDto> Get();
        Task<WorkOrderStatusDto> GetByKeyAsync(string statusId);
        Task<WorkOrderStatusDto> CreateAsync(WorkOrderStatusDto dto, string currentUser);
        Task<WorkOrderStatusDto> UpdateAsync(string statusId, WorkOrderStatusDto dto, string currentUser);
        Task DeleteAsync(string statusId);
    }
}
