using ValdaVex.Others.Authorization;
using BeasBusiness.Models.ExternalProduction;
using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Services.Repositories.Views;
using BeasBusiness.Models.Permission;

namespace ValdaVex.Controllers.Views.ExternalProduction;

/// <summary>
/// Query and ordering of outsourced production operations. Access is gated per action by the
/// "work-orders" permission: Read for querying, Write for ordering.
/// </summary>
[ApiController]
[Route("api/views/external-production")]
[Tags("External Production")]
public class ExternalProductionController : ControllerBase
{
    private readonly IExternalProductionRepository repository;

    public ExternalProductionController(IExternalProductionRepository repository)
    {
        this.repository = repository;
    }

    /// <summary>
    /// Gets external production data with filtering and pagination
    /// </summary>
    /// <remarks>
    /// Supports filtering by work order ID(s) or supplier code.
    /// At least one filter must be provided (workOrderId, workOrderIds, supplierCode).
    /// </remarks>
    /// <param name="request">Filter and pagination parameters</param>
    /// <param name="cancellationToken"></param>
    /// <returns>Paginated external production data</returns>
    [HttpPost]
    [RequirePermission("work-orders", AccessLevel.Read)]
    [ProducesResponseType(typeof(ExternalProductionResult), 200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<ExternalProductionResult>> GetExternalProduction([FromBody] ExternalProductionRequest request, CancellationToken cancellationToken)
    {
        // Validate request
        if (request.WorkOrderId == null &&
            (request.WorkOrderIds == null || request.WorkOrderIds.Count == 0) &&
            string.IsNullOrWhiteSpace(request.SupplierCode))
        {
            // Without at least one filter, the query would span all external production. An empty
            // WorkOrderIds list counts as no filter.
            return BadRequest(new { error = "At least one filter criteria is required", message = "Please provide a workOrderId, workOrderIds, or supplierCode" });
        }

        // Several filters may be set at once; how they combine is left to the repository.
        var result = await repository.LoadExternalProductionAsync(request, cancellationToken);
        
        return Ok(result);
    }

    /// <summary>
    /// Order external production operation
    /// </summary>
    /// <param name="workOrderId">Work order ID</param>
    /// <param name="workOrderPositionId">Work order position ID</param>
    /// <param name="operationId">Operation ID</param>
    /// <param name="request">Order request parameters</param>
    /// <param name="cancellationToken"></param>
    /// <returns>Order completion result</returns>
    [HttpPost("{workOrderId:int}/positions/{workOrderPositionId:int}/operations/{operationId:int}/order")]
    [RequirePermission("work-orders", AccessLevel.Write)]
    [ProducesResponseType(typeof(ExternalProductionOrderResultDto), 200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<ExternalProductionOrderResultDto>> Order(
        int workOrderId,
        int workOrderPositionId,
        int operationId,
        [FromBody] ExternalProductionOrderRequest request,
        CancellationToken cancellationToken)
    {
        // The three route ids are int-constrained, so non-numeric segments fail routing before
        // this runs. Whether the position belongs to the work order, and the operation to the
        // position, is not checked here.
        var result = await repository.OrderAsync(workOrderId, workOrderPositionId, operationId, request, cancellationToken);
        return Ok(result);
    }
}
