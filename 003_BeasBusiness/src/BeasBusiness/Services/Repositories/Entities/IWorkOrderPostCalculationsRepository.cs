/*
 * Recalculates work-order post-costing from a request DTO and user name, returning a run DTO;
 * cancellation is optional.
 */
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Models.ProductCostingAnalysis;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>Work-order post-calculation.</summary>
    public interface IWorkOrderPostCalculationsRepository
    {
        Task<WorkOrderPostCalculationRunDto> RecalculateAsync(WorkOrderPostCalculationRequestDto request, string user, CancellationToken ct = default);
    }
}
