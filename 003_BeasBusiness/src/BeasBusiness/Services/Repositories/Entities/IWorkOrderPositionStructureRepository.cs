/*
 * Checks whether a work-order position's structure can be refreshed and performs that refresh,
 * with the acting user optional.
 */
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionStructure;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IWorkOrderPositionStructureRepository
    {
        /// <summary>
        /// The returned check DTO is the same type IWorkOrderPositionsRepository takes as scope for
        /// merge and related calls.
        /// </summary>
        Task<WorkOrderPositionRefreshCheckDto> CanRefreshAsync(int docEntry, int lineNumber, CancellationToken ct = default);

        Task<WorkOrderPositionRefreshResultDto> RefreshAsync(int docEntry, int lineNumber, string? currentUser = null, CancellationToken ct = default);
    }
}
