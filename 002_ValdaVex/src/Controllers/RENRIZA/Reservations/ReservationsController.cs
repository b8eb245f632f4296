/*
 * Two controllers over reservation data, each delegating to an injected repository. The first
 * gives read-only listing and lookup of reservation lines, keyed by DocEntry plus LineNumber. The
 * second creates, pre-assigns and deletes manual work order reservations, and needs Edit access
 * rather than Read. Single-item results are written with RenrizaJsonOptions.PascalCase, while the
 * list endpoint goes through Ok with the default output settings.
 */
namespace ValdaVex.Controllers.RENRIZA.Reservations
{
    using global::System.Text.Json;
    using ValdaVex.Controllers;
    using ValdaVex.Infrastructure.Authorization;
    using ValdaVex.Infrastructure.Serialization;
    using BeasBusiness.Models.Reservation;
    using BeasBusiness.Models.Reservation.WoReservation;
    using BeasBusiness.Services.Repositories.Entities;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;

    /// <summary>
    /// Reservation headers/lines.
    /// </summary>
    [Route("api/renriza/Reservations")]
    [Tags("Reservations")]
    [RequirePermission("reservation-lines", BeasBusiness.Models.Permission.AccessLevel.Read)]
    public class ReservationsController : BaseODataController
    {
        /// <summary>
        /// Supplies the full reservation query; both Get overloads start from its Get().
        /// </summary>
        private readonly IReservationsRepository reservationsService;

        public ReservationsController(IReservationsRepository reservationsService)
        {
            this.reservationsService = reservationsService;
        }

        /// <summary>
        /// List reservations.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ReservationDto>), 200)]
        public ActionResult<IQueryable<ReservationDto>> Get()
        {
            // Returns the repository's queryable as is, so no filtering or paging happens in this
            // method.
            return Ok(reservationsService.Get());
        }

        /// <summary>
        /// Get a single reservation by its composite key (DocEntry + LineNumber).
        /// </summary>
        [HttpGet("{keyDocEntry}/{keyLineNumber}")]
        [ProducesResponseType(typeof(ReservationDto), 200)]
        [ProducesResponseType(404)]
        public ActionResult<ReservationDto> Get(
            [FromRoute] int keyDocEntry,
            [FromRoute] int keyLineNumber)
        {
            // Matches on both key parts; for example, /api/renriza/Reservations/120/3 returns the
            // first row with DocEntry 120 and LineNumber 3.
            ReservationDto? reservation = reservationsService.Get()
                .FirstOrDefault(x => x.DocEntry == keyDocEntry && x.LineNumber == keyLineNumber);

            if (reservation == null)
            {
                // Passes both key parts so the not-found response can name the composite key that
                // was requested.
                return RENRIZANotFound("RESERVATION", keyDocEntry, keyLineNumber);
            }

            // A JsonResult with PascalCase options is used instead of Ok, so this single item
            // keeps PascalCase property names.
            return new JsonResult(reservation, RenrizaJsonOptions.PascalCase);
        }
    }

    /// <summary>
    /// Manual resource reservations for work order demand lines.
    /// </summary>
    [ApiController]
    [Route("api/renriza/WoReservations")]
    [Tags("Wo Reservations")]
    [RequirePermission("wo-reservation", BeasBusiness.Models.Permission.AccessLevel.Edit)]
    public class WoReservationsController : ControllerBase
    {
        /// <summary>
        /// Does the actual create, pre-assign and delete work; every action here is a single call
        /// into it.
        /// </summary>
        private readonly IWoReservationsRepository woReservationsService;

        public WoReservationsController(IWoReservationsRepository woReservationsService)
        {
            this.woReservationsService = woReservationsService;
        }

        /// <summary>
        /// Create a reservation on a work order demand line.
        /// </summary>
        [HttpPost]
        [ProducesResponseType(typeof(ReservationDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> Post([FromBody] WoReservationRequestDto request)
        {
            // The actor is the value of the "UserCode" claim, or "System" when the caller has no
            // such claim.
            string actor = User.FindFirst("UserCode")?.Value ?? "System";
            // The request goes to the repository unchanged; this action does no validation of its
            // own.
            ReservationDto result = await woReservationsService.CreateAsync(request, actor);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Run the pre-assignment for a work order reservation request and return its result.
        /// </summary>
        [HttpPost("pre-assign")]
        [ProducesResponseType(typeof(WoPreAssignResultDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> PreAssign([FromBody] WoPreAssignRequestDto request)
        {
            string actor = User.FindFirst("UserCode")?.Value ?? "System";
            // Uses the same actor rule as Post, so pre-assignments are attributed the same way as
            // creations.
            WoPreAssignResultDto result = await woReservationsService.PreAssignAsync(request, actor);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Delete a manual reservation row.
        /// </summary>
        [HttpDelete]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> Delete([FromQuery] int docEntry, [FromQuery] int lineNumber)
        {
            // Both values come from the query string as plain ints, so an omitted parameter binds
            // as 0 instead of failing.
            await woReservationsService.DeleteAsync(docEntry, lineNumber);
            // Returns 204 with no body once the call completes; unlike DeleteForDemandLine, the
            // deleted key is not echoed back.
            return NoContent();
        }

        /// <summary>
        /// Convenience delete: locate the WO-type reservation by (WorkOrderId, WorkOrderPositionId, BomLineId)
        /// and delete it. Returns the deleted DocEntry on success.
        /// </summary>
        [HttpDelete("demand-line")]
        [ProducesResponseType(typeof(int), 200)]
        public async Task<ActionResult<int>> DeleteForDemandLine(
            [FromQuery] int workOrderId,
            [FromQuery] int workOrderPositionId,
            [FromQuery] int bomLineId)
        {
            // The repository finds the reservation from the three demand-line ids and returns its
            // DocEntry, so the caller learns which row was removed.
            int docEntry = await woReservationsService.DeleteForDemandLineAsync(
                workOrderId,
                workOrderPositionId,
                bomLineId);
            return Ok(docEntry);
        }
    }
}
