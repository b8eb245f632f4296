using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Contract for work order material lines keyed by document entry, line number and BOM line ID. It
/// offers queryable reads, a lookup, create, update and delete, and every write takes the current
/// user.
/// </summary>
public interface IWorkOrderMaterialsRepository {
    IQueryable<WorkOrderMaterialDto> Get();
    Task<WorkOrderMaterialDto> GetByKeyAsync(int docEntry, int lineNumber, int bomLineId);
    Task<WorkOrderMaterialDto> CreateAsync(WorkOrderMaterialDto dto, string currentUser);
    Task<WorkOrderMaterialDto> UpdateAsync(int docEntry, int lineNumber, int bomLineId, WorkOrderMaterialDto dto, string currentUser);
    Task DeleteAsync(int docEntry, int lineNumber, int bomLineId, string currentUser);
    /// <summary>
    /// Renumber works on a whole position, identified by document entry plus line number, rather
    /// than on a single material line.
    /// </summary>
    Task RenumberAsync(int docEntry, int lineNumber, string currentUser);
}
