/*
 * Provides read-only endpoints for reservation lines: a queryable list and a single-record lookup
 * by the composite key of document entry and line number. The class attribute requires read access
 * on reservation-lines for both.
 */
using BeasBusiness.Models.Reservation;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Others.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq;

namespace ValdaVex.Controllers.RENRIZA.Reservations
{
    [Route("api/renriza/Reservations")]
    [Tags("Reservations")]
    [RequirePermission("reservation-lines", BeasBusiness.Models.Permission.AccessLevel.Read)]
    public class ReservationsController : BaseODataController
    {
        private readonly IReservationsRepository reservationsService;

        public ReservationsController(IReservationsRepository reservationsService)
        {
            this.reservationsService = reservationsService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ReservationDto>), 200)]
        public ActionResult<IQueryable<ReservationDto>> Get()
        {
            return Ok(reservationsService.Get());
        }

        [HttpGet("{keyDocEntry}/{keyLineNumber}")]
        [ProducesResponseType(typeof(ReservationDto), 200)]
        [ProducesResponseType(404)]
        public ActionResult<ReservationDto> Get([FromRoute] int keyDocEntry, [FromRoute] int keyLineNumber)
        {
            // The keyed read filters the same queryable that the list endpoint returns and takes
            // the first match, so a request to /5/2 selects DocEntry 5 with LineNumber 2.
            var item = reservationsService.Get()
                .Where(x => x.DocEntry == keyDocEntry && x.LineNumber == keyLineNumber)
                .FirstOrDefault();

            if (item is null)
            {
                // Both key parts go into the not-found response so the caller sees which pair was
                // missing.
                return RENRIZANotFound("Reservation", ("DocEntry", keyDocEntry), ("LineNumber", keyLineNumber));
            }

            // A found record is written through JsonResult with the PascalCase options rather than
            // through Ok, so those options set its property naming.
            return new JsonResult(item, Others.Shared.RenrizaJsonOptions.PascalCase);
        }
    }
}
