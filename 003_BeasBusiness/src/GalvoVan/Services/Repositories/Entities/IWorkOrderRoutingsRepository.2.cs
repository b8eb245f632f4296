/*
 * Routing steps of a work order position, keyed by document entry, line number and position ID. It
 * offers queryable reads and a lookup, and its create, update and delete all take the current
 * user.
 */
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IWorkOrderRoutingsRepository {
    IQueryable<WorkOrderRoutingDto> Get();
    Task<WorkOrderRoutingDto> GetByKeyAsync(int docEntry, int lineNumber, int posId);
    Task<WorkOrderRoutingDto> CreateAsync(WorkOrderRoutingDto dto, string currentUser);
    Task<WorkOrderRoutingDto> UpdateAsync(int docEntry, int lineNumber, int posId, WorkOrderRoutingDto dto, string currentUser);
    Task DeleteAsync(int docEntry, int lineNumber, int posId, string currentUser);
    /// <summary>
    /// Renumber is scoped to a position and takes no step ID.
    /// </summary>
    Task RenumberAsync(int docEntry, int lineNumber, string currentUser);
}
