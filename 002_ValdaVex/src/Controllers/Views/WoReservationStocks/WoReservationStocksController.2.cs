using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.OData.UriParser;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using Microsoft.OData.Edm;
using Microsoft.AspNetCore.OData.Formatter;
using Microsoft.AspNetCore.OData.Results;
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Views.WoReservationStock;
using BeasBusiness.Services.Repositories.Views;
using BeasBusiness.Services.Repositories.Entities;

namespace ValdaVex.Controllers.Views.WoReservationStocks;

/// <summary>
/// Returns the repository's IQueryable inside Ok; the query is evaluated when the response is
/// written.
/// </summary>
[Route("api/renriza/WoReservationStocks")]
[Tags("Wo Reservation Stocks")]
[RequirePermission("wo-reservation", AccessLevel.READ)]
public class WoReservationStocksController : BaseODataController
{
    private readonly IWoReservationStocksRepository woReservationStocksService;

    public WoReservationStocksController(IWoReservationStocksRepository woReservationStocksService)
    {
        this.woReservationStocksService = woReservationStocksService;
    }

    /// <summary>
    /// Gets WO reservation data for a specific work order and one BOM line
    /// identified by (positionId, bomLineId).
    /// </summary>
    /// <param name="itemCode">Item code</param>
    /// <param name="workOrderId">Work order Id</param>
    /// <param name="positionId">BOM position identifier</param>
    /// <param name="bomLineId">BOM line identifier</param>
    /// <param name="version">BOM version</param>
    /// <param name="warehouseCode">Warehouse code</param>
    /// <returns>Filtered WO reservation stock records</returns>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WoReservationStockDto>), 200)]
    public ActionResult<IQueryable<WoReservationStockDto>> Get(
        [FromQuery] string? itemCode,
        [FromQuery] int workOrderId,
        [FromQuery] int positionId,
        [FromQuery] int bomLineId,
        [FromQuery] string? version,
        [FromQuery] string? warehouseCode)
    {
        // Parameter order differs from the action signature: version goes second in the call. Keep
        // this order if either signature changes.
        return Ok(
            woReservationStocksService.Get(
                itemCode, version, workOrderId, positionId, bomLineId, warehouseCode));
    }
}
