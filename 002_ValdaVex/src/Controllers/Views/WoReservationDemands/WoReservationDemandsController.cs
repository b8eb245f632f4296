/*
 * Lists reservation demands for one work order, optionally narrowed by position and BOM line, by
 * passing the query values straight to the repository under wo-reservation R.
 */
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.WoReservationDemands
{
    using BeasBusiness.Models.Views.WoReservationDemand;
    using BeasBusiness.Services.Repositories.Views;
    using Microsoft.AspNetCore.Http;

    [Route("api/renriza/WoReservationDemands")]
    [Tags("Wo Reservation Demands")]
    [ValdaVex.Infrastructure.Authorization.RequirePermission("wo-reservation", BeasBusiness.Models.Permission.AccessLevel.R)]
    public class WoReservationDemandsController : BaseODataController
    {
        private readonly IWoReservationDemandsRepository woReservationDemandsService;

        public WoReservationDemandsController(IWoReservationDemandsRepository woReservationDemandsService)
        {
            this.woReservationDemandsService = woReservationDemandsService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<WoReservationDemandDto>), 200)]
        public ActionResult<IQueryable<WoReservationDemandDto>> Get(
            [FromQuery] int workOrderId,
            [FromQuery] int? positionId,
            [FromQuery] int? bomLineId)
        {
            // Because workOrderId is not nullable, an omitted value binds to 0 with no error, and
            // absent position or BOM line ids arrive here as null.
            return Ok(woReservationDemandsService.Get(workOrderId, positionId, bomLineId));
        }
    }
}
