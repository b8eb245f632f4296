using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Models.WorkOrder.WorkOrderConfigVarEntry;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Variant-configuration selections for one work-order position.
    /// Keyed by DocEntry + LineNumber.
    /// </summary>
    public interface IWorkOrderConfigVarEntriesRepository
    {
        /// <summary>
        /// Returns an empty list when the position has no selections.
        /// </summary>
        Task<List<WorkOrderConfigVarEntryDto>> GetByPositionAsync(int docEntry, int lineNumber, CancellationToken ct = default);

        /// <summary>
        /// Saves one position's whole set.
        /// </summary>
        Task<List<WorkOrderConfigVarEntryDto>> ReplaceAsync(int docEntry, int lineNumber, IReadOnlyList<WorkOrderConfigVarEntryDto> rows, CancellationToken ct = default);
    }
}
