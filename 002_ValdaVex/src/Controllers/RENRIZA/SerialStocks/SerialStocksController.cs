/*
 * Serves a read-only queryable list of serial stocks from the injected repository, guarded by the
 * serial-numbers Read permission on the class.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Serial;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.SerialStocks;

[Route("api/renriza/SerialStocks")]
[Tags("SerialStocks")]
[RequirePermission("serial-numbers", AccessLevel.Read)]
public class SerialStocksController : BaseODataController
{
    private readonly ISerialStocksRepository serialStocksService;

    public SerialStocksController(ISerialStocksRepository serialStocksService)
    {
        this.serialStocksService = serialStocksService;
    }

    /// <summary>
    /// Obtiene una colección de stocks de series
    /// </summary>
    /// <returns></returns>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<SerialStockDto>), 200)]
    public ActionResult<IQueryable<SerialStockDto>> Get()
    {
        // No filtering happens here. The whole repository query is handed to Ok and runs when the
        // response is serialized.
        return Ok(serialStocksService.Get());
    }
}
