using BeasBusiness.Models.WorkOrder.WorkOrderConfigVarEntry;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Config variable entries of one work order position, identified by document entry and line
/// number. The contract reads the list, and replaces it by taking the full set of rows and
/// returning the resulting list.
/// </summary>
public interface IWorkOrderConfigVarEntriesRepository {
    Task<List<WorkOrderConfigVarEntryDto>> GetByPositionAsync(int docEntry, int lineNumber, CancellationToken ct = default);
    Task<List<WorkOrderConfigVarEntryDto>> ReplaceAsync(int docEntry, int lineNumber, IReadOnlyList<WorkOrderConfigVarEntryDto> rows, CancellationToken ct = default);
}
