/*
 * Covers the material-issue flow for work orders: demand lines, available stock for a request,
 * automatic assignment, posting, an allocation target per warehouse, and allocation. Posting and
 * allocation take the acting user and an optional cancellation token, and both return
 * WoMaterialIssuePostResultDto.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Models.Views.WoReservationDemand;
using BeasBusiness.Models.WoMaterialIssue;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IWoMaterialIssuesRepository
    {
        /// <summary>
        /// workOrderId is required; positionId is nullable, so the position may be left
        /// unspecified.
        /// </summary>
        IQueryable<WoReservationDemandDto> GetDemandLines(int workOrderId, int? positionId);
        Task<List<WoMaterialIssueStockDto>> GetStockAsync(WoMaterialIssueStockRequestDto request);
        Task<WoMaterialIssueAutoAssignResultDto> AutoAssignAsync(WoMaterialIssueAutoAssignRequestDto request);
        /// <summary>
        /// The cancellation token defaults, so callers may omit it; the acting user is mandatory.
        /// </summary>
        Task<WoMaterialIssuePostResultDto> PostAsync(WoMaterialIssuePostRequestDto request, string currentUser, CancellationToken ct = default);

        /// <summary>Allocation target for the given warehouse.</summary>
        Task<WoAllocationTargetDto> GetAllocationTargetAsync(string warehouseCode);

        /// <summary>
        /// Allocates stock to the work order.
        /// </summary>
        Task<WoMaterialIssuePostResultDto> AllocateAsync(WoMaterialIssueAllocationRequestDto request, string currentUser, CancellationToken ct = default);
    }
}
