/*
 * Exposes production requests with integer keys through list, keyed get, update, delete, a merge
 * check and work-order creation, all delegated to the repository. The read endpoints and the
 * update return MRP order dtos. The class requires Read access, and update, delete and
 * create-work-orders also require FullAccess. The keyed GET and the PUT share one
 * optimistic-concurrency filter argument. The two action-style endpoints write their results
 * through a JsonResult with PascalCase options instead of the default formatter.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ValdaVex.Controllers;
using BeasBusiness.Models.MrpOrder;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.ProductionRequest;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using ValdaVex.Infrastructure.Serialization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ProductionRequests;

[Route("api/renriza/ProductionRequests")]
[Tags("Production Requests")]
[RequirePermission("production-requests", AccessLevel.Read)]
public class ProductionRequestsController : BaseODataController
{
    private readonly IProductionRequestsRepository productionRequestsService;

    public ProductionRequestsController(IProductionRequestsRepository productionRequestsService)
    {
        this.productionRequestsService = productionRequestsService;
    }

    /// <summary>
    /// Gets all production requests (MRP order headers)
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<MrpOrderDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<MrpOrderDto>> Get()
    {
        return Ok(productionRequestsService.Get());
    }

    /// <summary>
    /// Gets a production request by key
    /// </summary>
    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_MRP_ORDER")]
    [ProducesResponseType(typeof(MrpOrderDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<MrpOrderDto>> Get([FromRoute] int key)
    {
        var result = await productionRequestsService.GetByKeyAsync(key);

        if (result == null)
        {
            // A null result is the only place this controller itself produces a 404.
            return RENRIZANotFound("PRODUCTION_REQUEST", key);
        }

        return Ok(result);
    }

    /// <summary>
    /// Updates an existing production request
    /// </summary>
    [HttpPut("{key}")]
    [RequirePermission("production-requests", AccessLevel.FullAccess)]
    [OptimisticConcurrency("BEAS_MRP_ORDER")]
    [ProducesResponseType(typeof(MrpOrderDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<MrpOrderDto>> Put(
        [FromRoute] int key,
        [FromBody] ProductionRequestUpdateDto dto)
    {
        // The body is the narrower update dto, but the response is the full MRP order dto that the
        // repository returns. Any 404 or 409 comes from the repository or the pipeline, not from
        // checks here.
        var result = await productionRequestsService.UpdateAsync(key, dto, GetCurrentUser());
        return Ok(result);
    }

    /// <summary>
    /// Deletes a production request
    /// </summary>
    [HttpDelete("{key}")]
    [RequirePermission("production-requests", AccessLevel.FullAccess)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromRoute] int key)
    {
        await productionRequestsService.DeleteAsync(key);
        return NoContent();
    }

    /// <summary>
    /// In ASP.NET Core routing a literal segment outranks the "{key}" template, so "merge-check" is
    /// never bound as a key. Only the class-level Read permission applies to this action.
    /// </summary>
    [HttpGet("merge-check")]
    [ProducesResponseType(typeof(ProductionRequestMergeCheckDto), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetMergeCheck(CancellationToken ct)
    {
        var result = await productionRequestsService.CheckMergeAsync(ct);
        // A JsonResult with explicit options fixes the property naming of this body, whatever the
        // app's default serializer settings are.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost("create-work-orders")]
    [RequirePermission("production-requests", AccessLevel.FullAccess)]
    [ProducesResponseType(typeof(ProductionRequestWorkOrdersResultDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    [ProducesResponseType(StatusCodes.Status502BadGateway)]
    public async Task<IActionResult> CreateWorkOrders(
        [FromBody] ProductionRequestWorkOrdersRequestDto request,
        CancellationToken ct)
    {
        // The cancellation token is the request's abort token, handed on so the repository can
        // stop if the client disconnects. The declared 400, 409 and 502 responses arise from the
        // repository or the pipeline.
        var result = await productionRequestsService.CreateWorkOrdersAsync(request, ct);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
