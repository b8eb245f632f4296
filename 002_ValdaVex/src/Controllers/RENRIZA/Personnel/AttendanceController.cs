/*
 * Exposes the time bookings of one person under api/renriza/Attendance and hands every request
 * straight to the injected IAttendanceRepository, returning its result. Reads and the draft
 * preview run under the class-level Read permission on personnel. Create, update, delete and
 * recalculation add a Write requirement on top of that. Single bookings are addressed by a numeric
 * double key in the route, and lists by a persId query value. Results are serialized with
 * RenrizaJsonOptions.PascalCase rather than the default formatter. Create and update also fetch
 * the current user from the base controller and pass it along.
 */
using System;
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Personnel
{
    /// <summary>
    /// Zeitbuchungen einer Person.
    /// </summary>
    [Route("api/renriza/Attendance")]
    [Microsoft.AspNetCore.Http.Tags("Personnel")]
    [RequirePermission("personnel", AccessLevel.Read)]
    public class AttendanceController : BaseODataController
    {
        private readonly IAttendanceRepository attendance;

        public AttendanceController(IAttendanceRepository attendance)
        {
            this.attendance = attendance;
        }

        /// <summary>Alle Buchungen einer Person.</summary>
        [HttpGet]
        [ProducesResponseType(typeof(global::System.Collections.Generic.List<BeasBusiness.Models.Personnel.AttendanceDto>), 200)]
        public async Task<ActionResult> Get([FromQuery] string persId)
        {
            // The person id is trimmed before the lookup, so a padded value such as " 4711 " finds
            // the same rows as "4711".
            var rows = await attendance.GetByPersonAsync(persId.Trim());
            return new JsonResult(rows, RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("{buchNrId}")]
        [ProducesResponseType(typeof(BeasBusiness.Models.Personnel.AttendanceDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Get([FromRoute] double buchNrId)
        {
            var row = await attendance.GetByKeyAsync(buchNrId);
            // A missing booking becomes a 404 response, built by the base helper from the entity
            // label and the requested key.
            if (row == null) return RENRIZANotFound("ATTENDANCE_BOOKING", buchNrId);
            return new JsonResult(row, RenrizaJsonOptions.PascalCase);
        }

        [HttpPost]
        [RequirePermission("personnel", AccessLevel.Write)]
        [ProducesResponseType(typeof(BeasBusiness.Models.Personnel.AttendanceDto), 201)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> Post([FromBody] BeasBusiness.Models.Personnel.AttendanceDto dto)
        {
            var user = GetCurrentUser();
            var created = await attendance.CreateAsync(dto, user);
            // The 201 status is set on the JsonResult itself, so no Location header is produced,
            // unlike a CreatedAtAction response.
            return new JsonResult(created, RenrizaJsonOptions.PascalCase) { StatusCode = 201 };
        }

        [HttpPut("{buchNrId}")]
        [RequirePermission("personnel", AccessLevel.Write)]
        [ProducesResponseType(typeof(BeasBusiness.Models.Personnel.AttendanceDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Put([FromRoute] double buchNrId, [FromBody] BeasBusiness.Models.Personnel.AttendanceDto dto)
        {
            var user = GetCurrentUser();
            var updated = await attendance.UpdateAsync(buchNrId, dto, user);
            return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
        }

        [HttpDelete("{buchNrId}")]
        [RequirePermission("personnel", AccessLevel.Write)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromRoute] double buchNrId)
        {
            await attendance.DeleteAsync(buchNrId);
            // This method only returns 204 once DeleteAsync completes; it does not produce the
            // declared 404 itself.
            return NoContent();
        }

        /// <summary>
        /// Vorschau für eine (auch noch ungespeicherte) Buchung, ohne zu speichern.
        /// </summary>
        [HttpPost("preview")]
        [ProducesResponseType(typeof(BeasBusiness.Models.Personnel.AttendancePreviewDto), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> Preview([FromBody] BeasBusiness.Models.Personnel.AttendanceDto draft)
        {
            // Preview has no Write attribute, so Read access is enough to call it. The draft goes
            // to the repository, and nothing in this method saves it.
            var preview = await attendance.PreviewAsync(draft);

            return new JsonResult(preview, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Berechnung einer Person für einen Zeitraum neu ausführen. Mit <c>scheduleNext=true</c> wird
        /// zusätzlich die nächste Batch-Berechnung angestoßen.
        /// </summary>
        [HttpPost("recalculate")]
        [RequirePermission("personnel", AccessLevel.Write)]
        [ProducesResponseType(typeof(int), 200)]
        public async Task<ActionResult> Recalculate([FromQuery] string persId, [FromQuery] DateTime from, [FromQuery] DateTime to, [FromQuery] bool scheduleNext = false)
        {
            // The count returned by the repository is sent back as the plain response body.
            var count = await attendance.RecalculateAsync(persId, from, to);

            // This runs only after RecalculateAsync has completed without throwing. It passes the
            // server's current local date, not the requested from or to.
            if (scheduleNext) await attendance.ScheduleNextBatchRecalculationAsync(DateTime.Today);

            return new JsonResult(count, RenrizaJsonOptions.PascalCase);
        }
    }
}
