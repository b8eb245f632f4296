/*
 * Read-only endpoint behind the wo-reservation read permission. It passes six query-string filters
 * straight to the reservation stocks repository and returns the repository's result with 200.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Views.WoReservationStock;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.WoReservationStocks;

[Route("api/renriza/WoReservationStocks")]
[Tags("Wo Reservation Stocks")]
[RequirePermission("wo-reservation", AccessLevel.Read)]
public class WoReservationStocksController : BaseODataController
{
	private readonly IWoReservationStocksRepository woReservationStocksService;

	public WoReservationStocksController(IWoReservationStocksRepository woReservationStocksService)
	{
		this.woReservationStocksService = woReservationStocksService;
	}

	[HttpGet]
	[ProducesResponseType(typeof(IQueryable<WoReservationStockDto>), StatusCodes.Status200OK)]
	public ActionResult<IQueryable<WoReservationStockDto>> Get([FromQuery] string itemCode, [FromQuery] int workOrderId, [FromQuery] int positionId, [FromQuery] int bomLineId,
		[FromQuery] string version, [FromQuery] string warehouseCode)
	{
		// The repository takes version second, ahead of the numeric ids, which differs from the
		// action's parameter order. Keep these arguments in step with the repository's signature.
		return Ok(this.woReservationStocksService.Get(itemCode, version, workOrderId, positionId, bomLineId, warehouseCode));
	}
}
