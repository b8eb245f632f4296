/*
 * Provides the work-order write endpoints for reservations: create one, pre-assign serial or batch
 * numbers, delete one line, or delete every reservation for a demand line. Each call goes straight
 * to the injected repository. The class attribute requires write access on wo-reservation for
 * every action. Create and pre-assign take the caller from the UserCode claim and fall back to the
 * literal System when the claim is absent. Their results are written as PascalCase JSON. The class
 * derives from ControllerBase with ApiController rather than from BaseODataController.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.Reservation.WoReservation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace ValdaVex.Controllers.RENRIZA.Reservations
{
    /// <summary>
    /// WO-centric write API for reservations.
    /// </summary>
    [ApiController]
    [Route("api/renriza/WoReservations")]
    [Tags("Wo Reservations")]
    [RequirePermission("wo-reservation", BeasBusiness.Models.Permission.AccessLevel.Write)]
    public class WoReservationsController : ControllerBase
    {
        private readonly IWoReservationsRepository woReservationsService;

        public WoReservationsController(IWoReservationsRepository woReservationsService)
        {
            this.woReservationsService = woReservationsService;
        }

        [HttpPost]
        [ProducesResponseType(typeof(ReservationDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> Post([FromBody] WoReservationRequestDto request)
        {
            var currentUser = User.FindFirst("UserCode")?.Value ?? "System";
            var created = await woReservationsService.CreateAsync(request, currentUser);
            // The created reservation is returned with status 200 through JsonResult, not as a
            // Created response with a Location header.
            return new JsonResult(created, Others.Shared.RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Pre-assigns serial or batch numbers to a WO material demand line.
        /// </summary>
        [HttpPost("pre-assign")]
        [ProducesResponseType(typeof(WoPreAssignResultDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> PreAssign([FromBody] WoPreAssignRequestDto request)
        {
            var currentUser = User.FindFirst("UserCode")?.Value ?? "System";
            var result = await woReservationsService.PreAssignAsync(request, currentUser);
            // The pre-assign result uses the same PascalCase serialization as Post, so both write
            // responses share one property naming.
            return new JsonResult(result, Others.Shared.RenrizaJsonOptions.PascalCase);
        }

        [HttpDelete]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> Delete([FromQuery] int docEntry, [FromQuery] int lineNumber)
        {
            // Both keys are read from the query string, and an absent parameter binds to 0 and is
            // passed on unchanged.
            await woReservationsService.DeleteAsync(docEntry, lineNumber);
            return NoContent();
        }

        /// <summary>
        /// Deletes all reservations for the specified demand line and returns
        /// the number of rows deleted.
        /// </summary>
        [HttpDelete("demand-line")]
        [ProducesResponseType(typeof(int), 200)]
        public async Task<ActionResult<int>> DeleteForDemandLine(
            [FromQuery] int workOrderId,
            [FromQuery] int workOrderPositionId,
            [FromQuery] int bomLineId)
        {
            var deleted = await woReservationsService.DeleteForDemandLineAsync(workOrderId, workOrderPositionId, bomLineId);
            // The count is always wrapped in Ok, so a demand line with no reservations yields 200
            // with 0 rather than a not-found status.
            return Ok(deleted);
        }
    }
}
