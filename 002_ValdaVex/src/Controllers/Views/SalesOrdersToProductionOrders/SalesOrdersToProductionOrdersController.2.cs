/*
 * Serves the Sales Orders to Production Orders grid through a single POST action, gated by the
 * "so-to-po" permission attribute. The action rejects a missing body with 400, lets the query
 * normalize itself, and hands it to the repository together with the request's cancellation token.
 * The repository's paged result is returned unchanged as 200.
 */
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Models.SalesOrdersToProductionOrders;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using ValdaVex.Others.Authorization;

namespace ValdaVex.Controllers.Views.SalesOrdersToProductionOrders;

/// <summary>
/// The RequirePermission attribute is applied here, as on the other view controllers.
/// </summary>
[ApiController]
[RequirePermission("so-to-po")]
[Route("api/views/sales-orders-to-production-orders")]
[Tags("Views")]
public class SalesOrdersToProductionOrdersController : ControllerBase
{
    /// <summary>
    /// Injected repository that does the actual grid loading.
    /// </summary>
    private readonly ISalesOrdersToProductionOrdersRepository salesOrdersToProductionOrdersService;
    private readonly ILogger<SalesOrdersToProductionOrdersController> logger;

    public SalesOrdersToProductionOrdersController(
        ISalesOrdersToProductionOrdersRepository salesOrdersToProductionOrdersService,
        ILogger<SalesOrdersToProductionOrdersController> logger)
    {
        this.salesOrdersToProductionOrdersService = salesOrdersToProductionOrdersService;
        this.logger = logger;
    }

    /// <summary>
    /// Carga la grilla de Sales Orders to Production Orders con paginación, filtros y advanced filters
    /// </summary>
    [HttpPost("grid")]
    [ProducesResponseType(typeof(BeasResults<SalesOrdersToProductionOrdersDto>), 200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<BeasResults<SalesOrdersToProductionOrdersDto>>> GetGrid(
        CancellationToken cancellationToken,
        [FromBody] SalesOrdersToProductionOrdersGridQuery query)
    {
        // A null body is answered with a plain-text 400 before any repository work starts.
        if (query == null)
            return BadRequest("Query body is required.");

        // The query is mutated in place, so the repository receives the normalized object.
        query.Normalize();

        // Passing the token lets an aborted request stop the load.
        var results = await salesOrdersToProductionOrdersService.LoadGridAsync(query, cancellationToken);
        return Ok(results);
    }
}
