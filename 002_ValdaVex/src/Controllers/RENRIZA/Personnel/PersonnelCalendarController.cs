/*
 * Returns the computed day-by-day calendar of one person for a date range, under
 * api/renriza/PersonnelCalendar. It has a single read-only GET that needs only Read on personnel.
 * That GET forwards the trimmed person id and both bounds to
 * IPersonnelCalendarRepository.GetDaysAsync and serializes the resulting days with
 * RenrizaJsonOptions.PascalCase.
 */
using System;
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Personnel
{
    /// <summary>
    /// Berechneter Tageskalender einer Person — vgl. <see cref="IPersonnelCalendarRepository"/>. Rein lesend.
    /// </summary>
    [Route("api/renriza/PersonnelCalendar")]
    [Microsoft.AspNetCore.Http.Tags("Personnel")]
    [RequirePermission("personnel", AccessLevel.Read)]
    public class PersonnelCalendarController : BaseODataController
    {
        private readonly IPersonnelCalendarRepository personnelCalendar;

        public PersonnelCalendarController(IPersonnelCalendarRepository personnelCalendar)
        {
            this.personnelCalendar = personnelCalendar;
        }

        /// <summary>Berechneter Tageskalender für einen Zeitraum.</summary>
        /// <param name="from">Von (Tag).</param>
        /// <param name="to">Bis (Tag).</param>
        [HttpGet]
        [ProducesResponseType(typeof(global::System.Collections.Generic.List<PersonnelCalendarDayDto>), 200)]
        public async Task<ActionResult> Get([FromQuery] string persId, [FromQuery] DateTime from, [FromQuery] DateTime to)
        {
            // No check of from against to is made here; both bounds go to the repository exactly
            // as bound from the query.
            var calendar = await personnelCalendar.GetDaysAsync(persId.Trim(), from, to);
            return new JsonResult(calendar, RenrizaJsonOptions.PascalCase);
        }
    }
}
