using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.ExternalProduction;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.ExternalProduction;

/// <summary>
/// Controller for the external production view.
/// </summary>
/// <param name="repository">External Production repository dependency</param>
[ApiController]
[Route("api/views/external-production")]
[Tags("External Production")]
public class ExternalProductionController(
    IExternalProductionRepository repository) : ControllerBase
{
    /// <summary>
    /// Retrieves external production line-operations across all selected work orders.
    /// </summary>
    /// <param name="request">Filter parameters (workOrderId / workOrderIds / supplierCode)</param>
    /// <param name="cancellationToken">Request cancellation token</param>
    /// <returns>ExternalProductionResult envelope</returns>
    /// <response code="200">Returns the external production line-operations</response>
    /// <response code="400">At least one filter criterion must be provided</response>
    [HttpPost]
    [RequirePermission("work-orders", AccessLevel.View)]
    [ProducesResponseType(typeof(ExternalProductionResult), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<ExternalProductionResult>> GetExternalProduction(
        [FromBody] ExternalProductionRequest request,
        CancellationToken cancellationToken)
    {
        // At least one filter criterion must be provided
        if (!request.WorkOrderId.HasValue &&
            (request.WorkOrderIds == null || request.WorkOrderIds.Count == 0) &&
            string.IsNullOrWhiteSpace(request.SupplierCode))
        {
            // Without this check an empty filter would load external production across every work
            // order; a workOrderIds list that is empty counts as no filter.
            throw new ArgumentException(
                "At least one filter criterion is required. Please provide a workOrderId, workOrderIds, or supplierCode.");
        }

        // The request goes on whole, so how several filters combine when more than one is given is
        // decided by the repository.
        var result = await repository.LoadExternalProductionAsync(request, cancellationToken);
        return Ok(result);
    }

    /// <summary>Places the order for an external production operation of a work order position.</summary>
    [HttpPost("{workOrderId:int}/positions/{workOrderPositionId:int}/operations/{operationId:int}/order")]
    [RequirePermission("work-orders", AccessLevel.Modify)]
    [ProducesResponseType(typeof(ExternalProductionOrderResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<ExternalProductionOrderResultDto>> Order(
        int workOrderId, int workOrderPositionId, int operationId,
        [FromBody] ExternalProductionOrderRequest request, CancellationToken cancellationToken)
    {
        // The route ids are bound as path integers and passed unchecked; whether the position and
        // operation belong to the work order is left to the repository.
        var result = await repository.OrderAsync(workOrderId, workOrderPositionId, operationId, request, cancellationToken);
        return Ok(result);
    }
}
