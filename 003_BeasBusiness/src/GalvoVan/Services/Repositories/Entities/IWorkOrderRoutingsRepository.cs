/*
 * Declares the work order operation contract on top of the generic DTO service, adding read,
 * update and delete by the three-part key plus renumbering of a position's operations.
 */
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Services.Repositories.GenericInterfaces;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IWorkOrderRoutingsRepository : IGenericService<WorkOrderRoutingDto>
    {
        Task<WorkOrderRoutingDto?> GetByKeyAsync(int docEntry, int lineNumber, int posId);
        Task<WorkOrderRoutingDto> UpdateAsync(int docEntry, int lineNumber, int posId, WorkOrderRoutingDto dto, string currentUser);
        Task DeleteAsync(int docEntry, int lineNumber, int posId, string currentUser);
        Task RenumberAsync(int docEntry, int lineNumber, string currentUser);
    }
}
