using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.OData.UriParser;
using System.Linq;
using Microsoft.OData.Edm;
using Microsoft.AspNetCore.OData.Formatter;
using Microsoft.AspNetCore.OData.Results;
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Views.WoReservationDemand;
using BeasBusiness.Services.Repositories.Views;

namespace ValdaVex.Controllers.Views.WoReservationDemands;

/// <summary>
/// Shares the "wo-reservation" permission with WoReservationStocksController, so granting one
/// grants both.
/// </summary>
[Route("api/renriza/WoReservationDemands")]
[Tags("Wo Reservation Demands")]
[RequirePermission("wo-reservation", AccessLevel.READ)]
public class WoReservationDemandsController : BaseODataController
{
    private readonly IWoReservationDemandsRepository woReservationDemandsService;

    public WoReservationDemandsController(IWoReservationDemandsRepository woReservationDemandsService)
    {
        this.woReservationDemandsService = woReservationDemandsService;
    }

    /// <summary>
    /// Gets WO reservation demand data for a specific work order and, optionally,
    /// one BOM line via (positionId, bomLineId).
    /// </summary>
    /// <param name="workOrderId">Work order Id</param>
    /// <param name="positionId">BOM position identifier (optional)</param>
    /// <param name="bomLineId">BOM line identifier (optional)</param>
    /// <returns>Filtered WO Requirement Demand data</returns>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WoReservationDemandDto>), 200)]
    public ActionResult<IQueryable<WoReservationDemandDto>> Get(
        [FromQuery] int workOrderId,
        [FromQuery] int? positionId,
        [FromQuery] int? bomLineId)
    {
        // positionId and bomLineId stay null when absent, so filtering to a BOM line is optional
        // here, unlike the stocks endpoint.
        return Ok(woReservationDemandsService.Get(workOrderId, positionId, bomLineId));
    }
}
