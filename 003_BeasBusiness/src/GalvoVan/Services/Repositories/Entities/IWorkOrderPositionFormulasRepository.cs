using BeasBusiness.Models.WorkOrder.WorkOrderPositionFormula;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Formula recalculation for a single work order position.
/// </summary>
public interface IWorkOrderPositionFormulasRepository {
    /// <summary>
    /// Re-runs the BEAS_CORE formula calculation (ProductionPositionsFormulas.SetFormulas)
    /// against a work order position. If the position is already persisted, the updated
    /// values and any messages are persisted as well.
    /// </summary>
    Task<WorkOrderPositionFormulaResultDto> RecalculateAsync(
        int docEntry, int lineNumber, CancellationToken ct = default);
}
