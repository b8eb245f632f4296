/*
 * Contract for four kinds of rows attached to a work order routing step: tools, utilities,
 * parallel resources and alternative resources. Each kind has its own queryable read, lookup,
 * create and update. All four share one key made of document entry, line number, position ID and
 * tool position ID. A single DeleteAsync takes only that key plus the current user, with nothing
 * naming the kind.
 */
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IWorkOrderRoutingDALRORELRepository {
    /// <summary>
    /// Each kind is a separate composable query, so callers filter by key fields themselves.
    /// </summary>
    IQueryable<WorkOrderRoutingToolDto> GetTools();
    IQueryable<WorkOrderRoutingUtilityDto> GetUtilities();
    IQueryable<WorkOrderRoutingParallelDto> GetParallelResources();
    IQueryable<WorkOrderRoutingAlternativeDto> GetAlternativeResources();

    /// <summary>
    /// All four lookups take the same four-part key. The last part is named toolPositionId for
    /// every kind, not only for tools.
    /// </summary>
    Task<WorkOrderRoutingToolDto> GetToolAsync(int docEntry, int lineNumber, int posId, int toolPositionId);
    Task<WorkOrderRoutingUtilityDto> GetUtilityAsync(int docEntry, int lineNumber, int posId, int toolPositionId);
    Task<WorkOrderRoutingParallelDto> GetParallelAsync(int docEntry, int lineNumber, int posId, int toolPositionId);
    Task<WorkOrderRoutingAlternativeDto> GetAlternativeAsync(int docEntry, int lineNumber, int posId, int toolPositionId);

    /// <summary>
    /// Create takes only the DTO, so the new row's key comes from its fields, and each create
    /// records the current user.
    /// </summary>
    Task<WorkOrderRoutingToolDto> CreateToolAsync(WorkOrderRoutingToolDto dto, string currentUser);
    Task<WorkOrderRoutingUtilityDto> CreateUtilityAsync(WorkOrderRoutingUtilityDto dto, string currentUser);
    Task<WorkOrderRoutingParallelDto> CreateParallelAsync(WorkOrderRoutingParallelDto dto, string currentUser);
    Task<WorkOrderRoutingAlternativeDto> CreateAlternativeAsync(WorkOrderRoutingAlternativeDto dto, string currentUser);

    /// <summary>
    /// Update takes the key apart from the DTO, as the lookups do, together with the current user.
    /// </summary>
    Task<WorkOrderRoutingToolDto> UpdateToolAsync(int docEntry, int lineNumber, int posId, int toolPositionId, WorkOrderRoutingToolDto dto, string currentUser);
    Task<WorkOrderRoutingUtilityDto> UpdateUtilityAsync(int docEntry, int lineNumber, int posId, int toolPositionId, WorkOrderRoutingUtilityDto dto, string currentUser);
    Task<WorkOrderRoutingParallelDto> UpdateParallelAsync(int docEntry, int lineNumber, int posId, int toolPositionId, WorkOrderRoutingParallelDto dto, string currentUser);
    Task<WorkOrderRoutingAlternativeDto> UpdateAlternativeAsync(int docEntry, int lineNumber, int posId, int toolPositionId, WorkOrderRoutingAlternativeDto dto, string currentUser);

    /// <summary>
    /// Deletion has no per-kind variant and no kind argument; the four-part key alone picks the
    /// row.
    /// </summary>
    Task DeleteAsync(int docEntry, int lineNumber, int posId, int toolPositionId, string currentUser);
}
