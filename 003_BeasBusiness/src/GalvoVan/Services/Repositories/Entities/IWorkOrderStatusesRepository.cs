/*
 * Contract for work order statuses keyed by a status ID string. Create and update take the current
 * user; delete takes only the key.
 */
using BeasBusiness.Models.WorkOrder.WorkOrderStatus;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IWorkOrderStatusesRepository {
    IQueryable<WorkOrderStatusDto> Get();
    Task<WorkOrderStatusDto> GetByKeyAsync(string statusId);
    Task<WorkOrderStatusDto> CreateAsync(WorkOrderStatusDto dto, string currentUser);
    Task<WorkOrderStatusDto> UpdateAsync(string statusId, WorkOrderStatusDto dto, string currentUser);
    Task DeleteAsync(string statusId);
}
