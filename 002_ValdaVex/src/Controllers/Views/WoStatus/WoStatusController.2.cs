/*
 * Provides the WO Status grid and a lookup of sales order lines by SO number, both behind the
 * "wo-status" READ permission. The grid action rejects a null body, then clamps paging: Page below
 * 1 becomes 1, and MaxToShow below 1 becomes 50. It then passes the query to the repository. The
 * lookup relies on the int route constraint for the type and on its own check for a positive
 * value.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WoStatus;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace ValdaVex.Controllers.Views.WoStatus;

[ApiController]
[Route("api/views/wo-status")]
[Tags("Views")]
[RequirePermission("wo-status", AccessLevel.READ)]
public class WoStatusController : ControllerBase
{
    private readonly IWoStatusRepository woStatusService;
    private readonly ILogger<WoStatusController> logger;

    public WoStatusController(IWoStatusRepository woStatusService, ILogger<WoStatusController> logger)
    {
        this.woStatusService = woStatusService;
        this.logger = logger;
    }


    /// <summary>
    /// Carga la grilla de WO Status con paginación, filtros y advanced filters
    /// </summary>
    [HttpPost("grid")]
    [ProducesResponseType(typeof(BeasResults<WoStatusGridRowDto>), 200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<BeasResults<WoStatusGridRowDto>>> GetGrid(
        CancellationToken cancellationToken,
        [FromBody] WoStatusGridQuery query)
    {
        if (query == null)
            return BadRequest("Query body is required.");

        // Page 0 or -3 becomes 1, while Page 4 stays 4.
        query.Page = query.Page < 1 ? 1 : query.Page;
        // MaxToShow 0 becomes 50 rather than 1. Values such as 200 are kept, because there is no
        // upper cap here.
        query.MaxToShow = query.MaxToShow < 1 ? 50 : query.MaxToShow;

        var results = await woStatusService.LoadWoStatusGridAsync(query, cancellationToken);
        return Ok(results);
    }

    /// <summary>
    /// Obtiene las líneas de una Sales Order por SO Number
    /// </summary>
    /// <param name="soNumber">DocNum de la Sales Order</param>
    [HttpGet("sales-order-lines/{soNumber:int}")]
    [ProducesResponseType(typeof(List<SalesOrderLineLookupDto>), 200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<List<SalesOrderLineLookupDto>>> GetSalesOrderLines(
        CancellationToken cancellationToken,
        int soNumber)
    {
        // Non-numeric segments already fail the int route constraint. This check covers 0 and
        // negative numbers.
        if (soNumber <= 0)
            return BadRequest("SO Number must be greater than 0.");

        // The token lets an aborted request cancel the lookup.
        var lines = await woStatusService.GetSalesOrderLinesAsync(soNumber, cancellationToken);
        return Ok(lines);
    }
}
