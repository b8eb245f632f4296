using BeasBusiness.Models.Operation.OperationDALROREL;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository interface for the four typed DALROREL subtables of Operations:
///   MKY_OP_CUR_DALROREL       — parent (TYPE, COUNTER, LABOR, INTERV)
///   MKY_OP_CUR_DALROREL_DET   — Detail: matching LinePos rows (CounterId = Default 'Counter 1')
///   MKY_OP_CUR_DALROREL_PARAL — configured parallel processes (shared across all Resource types)
///   MKY_OP_CUR_DALROREL_ALT   — configured alternative setups (shared across all Resource types)
///
/// Composite key is (PositionId, CounterId, LinePos) — CounterId is fixed to 'Counter 1'
/// as the standard in the GUI and not exposed via the UI.
/// </summary>
public interface IOperationDALRORELRepository
{
    // ==================== View tools ====================
    IQueryable<OperationToolDto> GetTools();
    /// <summary>
    /// Utilities share the parent and PARAL/ALT tables with tools, under a CounterId fixed to
    /// 'Counter 1'.
    /// </summary>
    IQueryable<OperationUtilityDto> GetUtilities();
    /// <summary>
    /// One PARAL table serves all resource types.
    /// </summary>
    IQueryable<OperationParallelDto> GetParallelResources();
    /// <summary>
    /// One ALT table serves all resource types.
    /// </summary>
    IQueryable<OperationAlternativeDto> GetAlternativeResources();

    // ==================== Single rows ====================
    Task<OperationToolDto?> GetToolAsync(string operationCode, int toolPositionId);
    /// <summary>
    /// CounterId is not a parameter; it is always the fixed default, so operationCode and
    /// toolPositionId are enough to find a row.
    /// </summary>
    Task<OperationUtilityDto?> GetUtilityAsync(string operationCode, int toolPositionId);
    /// <summary>
    /// toolPositionId maps to LinePos within the fixed counter.
    /// </summary>
    Task<OperationParallelDto?> GetParallelAsync(string operationCode, int toolPositionId);
    /// <summary>
    /// Returns null when no alternative exists at that LinePos.
    /// </summary>
    Task<OperationAlternativeDto?> GetAlternativeAsync(string operationCode, int toolPositionId);

    // ==================== Tool CRUD ====================
    Task<OperationToolDto> CreateToolAsync(OperationToolDto dto, string currentUser);

    // ==================== Utility CRUD ====================
    Task<OperationUtilityDto> CreateUtilityAsync(OperationUtilityDto dto, string currentUser);

    // ==================== Parallel processes CRUD ====================
    Task<OperationParallelDto> CreateParallelAsync(OperationParallelDto dto, string currentUser);

    // ==================== Alternative setups CRUD ====================
    Task<OperationAlternativeDto> CreateAlternativeAsync(OperationAlternativeDto dto, string currentUser);

    // ==================== Tool UPDATE ====================
    Task<OperationToolDto> UpdateToolAsync(
        string operationCode, int toolPositionId, OperationToolDto dto, string currentUser);

    // ==================== Utility UPDATE ====================
    Task<OperationUtilityDto> UpdateUtilityAsync(
        string operationCode, int toolPositionId, OperationUtilityDto dto, string currentUser);

    // ==================== Parallel UPDATE ====================
    Task<OperationParallelDto> UpdateParallelAsync(
        string operationCode, int toolPositionId, OperationParallelDto dto, string currentUser);

    // ==================== Alternative UPDATE ====================
    Task<OperationAlternativeDto> UpdateAlternativeAsync(
        string operationCode, int toolPositionId, OperationAlternativeDto dto, string currentUser);

    // ==================== DELETE ====================
    Task DeleteAsync(string operationCode, int toolPositionId, string currentUser);
}
