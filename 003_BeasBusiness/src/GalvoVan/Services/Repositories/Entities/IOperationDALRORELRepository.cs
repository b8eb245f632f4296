/*
 * Declares access to four kinds of operation resource rows: tools, utilities, parallel resources
 * and alternative resources. Each kind is addressed by an operation code and a tool position id.
 * Each kind has its own query, keyed read, create and update, while a single DeleteAsync is
 * declared for all of them.
 */
using BeasBusiness.Models.Operation.OperationDALROREL;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IOperationDALRORELRepository
{
    IQueryable<OperationToolDto> GetTools();
    IQueryable<OperationUtilityDto> GetUtilities();
    IQueryable<OperationParallelDto> GetParallelResources();
    IQueryable<OperationAlternativeDto> GetAlternativeResources();

    /// <summary>
    /// All four keyed reads may return null and share the same key shape, so the caller picks the
    /// kind by choosing the method.
    /// </summary>
    Task<OperationToolDto?> GetToolAsync(string operationCode, int toolPositionId);
    Task<OperationUtilityDto?> GetUtilityAsync(string operationCode, int toolPositionId);
    Task<OperationParallelDto?> GetParallelAsync(string operationCode, int toolPositionId);
    Task<OperationAlternativeDto?> GetAlternativeAsync(string operationCode, int toolPositionId);

    /// <summary>
    /// Creates carry the key inside the DTO, while updates take it as separate arguments next to
    /// the DTO.
    /// </summary>
    Task<OperationToolDto> CreateToolAsync(OperationToolDto dto, string currentUser);
    Task<OperationUtilityDto> CreateUtilityAsync(OperationUtilityDto dto, string currentUser);
    Task<OperationParallelDto> CreateParallelAsync(OperationParallelDto dto, string currentUser);
    Task<OperationAlternativeDto> CreateAlternativeAsync(OperationAlternativeDto dto, string currentUser);

    Task<OperationToolDto> UpdateToolAsync(string operationCode, int toolPositionId, OperationToolDto dto, string currentUser);
    Task<OperationUtilityDto> UpdateUtilityAsync(string operationCode, int toolPositionId, OperationUtilityDto dto, string currentUser);
    Task<OperationParallelDto> UpdateParallelAsync(string operationCode, int toolPositionId, OperationParallelDto dto, string currentUser);
    Task<OperationAlternativeDto> UpdateAlternativeAsync(string operationCode, int toolPositionId, OperationAlternativeDto dto, string currentUser);

    /// <summary>
    /// Takes the acting user, and its parameters name no kind, only the shared operationCode and
    /// toolPositionId pair.
    /// </summary>
    Task DeleteAsync(string operationCode, int toolPositionId, string currentUser);
}
