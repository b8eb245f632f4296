using ValdaVex.Controllers;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Views.MrpItemWarehouse;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.MrpItemWarehouses;

/// <summary>
/// Both variants read the staging set only; there is no scenarioId parameter to select another
/// scenario.
/// </summary>
[Route("api/renriza/MrpItemWarehouses")]
[Tags("MRP Results")]
[RequirePermission("mrp-scenarios", AccessLevel.ReadOnly)]
public class MrpItemWarehousesController : BaseODataController
{
    private readonly IMrpItemWarehousesRepository mrpItemWarehousesService;

    public MrpItemWarehousesController(IMrpItemWarehousesRepository mrpItemWarehousesService)
    {
        this.mrpItemWarehousesService = mrpItemWarehousesService;
    }

    /// <summary>
    /// Returns the staging MRP item-warehouse recommendations loaded by the
    /// last <c>POST /api/engine/mrp-items-warehouses</c> run (always
    /// scenarioId = 0, staging). Use <c>replenishment=true</c> for the
    /// printer-ready replenishment list (ORDER_TYPE MANUFACTURE/EXPIRATION/
    /// COVERAGE).
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<MrpItemWarehouseDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<MrpItemWarehouseDto>> Get([FromQuery] bool replenishment = false)
    {
        // The flag only picks which repository query runs; omitting it returns the full list,
        // never the replenishment subset.
        return Ok(replenishment ? mrpItemWarehousesService.GetReplenishment() : mrpItemWarehousesService.Get());
    }
}
