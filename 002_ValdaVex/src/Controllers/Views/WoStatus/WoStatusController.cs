/*
 * Work order status grid and sales order line lookups, both behind the wo-status read permission.
 * Each action checks its input and throws ArgumentException on a missing body or a non-positive
 * number. It then awaits the repository with the request's cancellation token and returns the
 * result with 200.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WoStatus;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.WoStatus;

/// <summary>Work Order Status grid. POST grid loads the grid for a query; GET
/// sales-order-lines/{soNumber} lists the lines of a sales order.</summary>
[ApiController]
[Route("api/views/wo-status")]
[Tags("Views")]
[RequirePermission("wo-status", AccessLevel.Read)]
public class WoStatusController : ControllerBase
{
	private readonly IWoStatusRepository woStatusService;

	private readonly ILogger<WoStatusController> logger;

	public WoStatusController(IWoStatusRepository woStatusService, ILogger<WoStatusController> logger)
	{
		this.woStatusService = woStatusService;
		this.logger = logger;
	}

	[HttpPost("grid")]
	[ProducesResponseType(typeof(BeasResults<WoStatusGridRowDto>), StatusCodes.Status200OK)]
	[ProducesResponseType(StatusCodes.Status400BadRequest)]
	public async Task<ActionResult<BeasResults<WoStatusGridRowDto>>> GetGrid(CancellationToken cancellationToken, [FromBody] WoStatusGridQuery query)
	{
		// The body can bind as null, and this check throws ArgumentException before Normalize
		// would dereference it.
		if (query is null)
		{
			throw new ArgumentException("Query body is required.");
		}

		// Normalize runs before the load, so the repository only receives the normalized query.
		query.Normalize();

		BeasResults<WoStatusGridRowDto> results = await this.woStatusService.LoadWoStatusGridAsync(query, cancellationToken);

		return Ok(results);
	}

	[HttpGet("sales-order-lines/{soNumber:int}")]
	[ProducesResponseType(typeof(List<SalesOrderLineLookupDto>), StatusCodes.Status200OK)]
	[ProducesResponseType(StatusCodes.Status400BadRequest)]
	public async Task<ActionResult<List<SalesOrderLineLookupDto>>> GetSalesOrderLines(CancellationToken cancellationToken, int soNumber)
	{
		// The int route constraint accepts zero and negative values, so this check rejects them.
		// For example, sales-order-lines/0 throws.
		if (soNumber <= 0)
		{
			throw new ArgumentException("SO Number must be greater than 0.");
		}

		List<SalesOrderLineLookupDto> results = await this.woStatusService.GetSalesOrderLinesAsync(soNumber, cancellationToken);

		return Ok(results);
	}
}
