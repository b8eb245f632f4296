using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Issues ("withdraws") stock against a work-order position's BOM
    /// component.
    /// </summary>
    public interface IWorkOrderMaterialIssueRepository
    {
        /// <summary>
        /// The three keys name the work order, the position, and the BOM line being issued.
        /// </summary>
        Task<WorkOrderMaterialIssueResultDto> IssueAsync(int docEntry, int lineNumber, int bomLineId, WorkOrderMaterialIssueRequestDto request, CancellationToken ct = default);
    }
}
