using BeasBusiness.Models.WorkOrder.WorkOrderPositionStructure;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// CanRefreshAsync is meant to be checked before RefreshAsync.
/// </summary>
public interface IWorkOrderPositionStructureRepository {
    /// <summary>
    /// Returns whether a position's BOM and routing structure can currently be refreshed.
    /// </summary>
    Task<WorkOrderPositionRefreshCheckDto> CanRefreshAsync(
        int docEntry,
        int lineNumber,
        CancellationToken ct = default);

    /// <summary>
    /// Refreshes a work order position's BOM and routing structure by execution of
    /// <c>PROCEDURE_BEAS_PRODUCTION_POSITIONNSTRUCTURECOPY</c>.
    /// </summary>
    Task<WorkOrderPositionRefreshResultDto> RefreshAsync(
        int docEntry,
        int lineNumber,
        CancellationToken ct = default);
}
