/*
 * Exposes HTTP endpoints for absence bookings: a list by person, a single booking by numeric id,
 * create, update and delete. It also has two calendar helpers, one counting the workdays in a date
 * range and one computing the date reached after a given number of workdays. Each action passes
 * its inputs straight to the injected absence repository and serializes the returned value with
 * PascalCase JSON options instead of the default serializer settings. Reads need the personnel
 * Read permission from the class attribute, and each write action adds a Write requirement on top.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Personnel
{
    [Route("api/renriza/Absence")]
    [Tags("Personnel")]
    [RequirePermission("personnel", AccessLevel.Read)]
    public class AbsenceController : BaseODataController
    {
        /// <summary>
        /// Single repository, supplied through the constructor, that performs every lookup,
        /// calculation and change for this controller.
        /// </summary>
        private readonly IAbsenceRepository absence;

        public AbsenceController(IAbsenceRepository absence)
        {
            this.absence = absence;
        }

        [HttpGet]
        [ProducesResponseType(typeof(List<AbsenceDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult> Get([FromQuery] string persId)
        {
            // The id is trimmed first, so a query value of " P01 " reaches the repository as
            // "P01".
            List<AbsenceDto> result = await absence.GetByPersonAsync(persId.Trim());
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("Workdays")]
        [ProducesResponseType(typeof(WorkdayCountResult), StatusCodes.Status200OK)]
        public async Task<ActionResult> GetWorkdays([FromQuery] DateTime from, [FromQuery] DateTime to)
        {
            // The counting rule lives in the repository; the count is wrapped in a result object
            // rather than returned as a bare number.
            int workdays = await absence.CountWorkdaysAsync(from, to);
            return new JsonResult(new WorkdayCountResult(workdays), RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("EndDate")]
        [ProducesResponseType(typeof(WorkdayEndDateResult), StatusCodes.Status200OK)]
        public async Task<ActionResult> GetEndDate([FromQuery] DateTime from, [FromQuery] int workdays)
        {
            // A null end date is passed through inside the result object; this action does not
            // turn it into a 404.
            DateTime? end = await absence.AddWorkdaysAsync(from, workdays);
            return new JsonResult(new WorkdayEndDateResult(end), RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// The int constraint keeps this route from matching the literal "Workdays" and "EndDate"
        /// segments.
        /// </summary>
        [HttpGet("{buchNrId:int}")]
        [ProducesResponseType(typeof(AbsenceDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult> Get([FromRoute] int buchNrId)
        {
            AbsenceDto dto = await absence.GetByKeyAsync(buchNrId);
            if (dto is null)
            {
                // A null from the repository is the only not-found path in this action.
                return RENRIZANotFound("ABSENCE_BOOKING", buchNrId);
            }
            return new JsonResult(dto, RenrizaJsonOptions.PascalCase);
        }

        [HttpPost]
        [RequirePermission("personnel", AccessLevel.Write)]
        [ProducesResponseType(typeof(AbsenceDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        public async Task<ActionResult> Post([FromBody] AbsenceDto dto)
        {
            string user = GetCurrentUser();
            AbsenceDto created = await absence.CreateAsync(dto, user);
            // The 201 status is set on the JsonResult itself, so no Location header is produced.
            return new JsonResult(created, RenrizaJsonOptions.PascalCase) { StatusCode = StatusCodes.Status201Created };
        }

        [HttpPut("{buchNrId:int}")]
        [RequirePermission("personnel", AccessLevel.Write)]
        [ProducesResponseType(typeof(AbsenceDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult> Put([FromRoute] int buchNrId, [FromBody] AbsenceDto dto)
        {
            string user = GetCurrentUser();
            // There is no null check here, so whatever UpdateAsync returns or throws decides the
            // response.
            AbsenceDto updated = await absence.UpdateAsync(buchNrId, dto, user);
            return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
        }

        [HttpDelete("{buchNrId:int}")]
        [RequirePermission("personnel", AccessLevel.Write)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult> Delete([FromRoute] int buchNrId)
        {
            await absence.DeleteAsync(buchNrId);
            // The method has no not-found branch of its own; it returns 204 once DeleteAsync
            // completes without throwing.
            return NoContent();
        }
    }
}
