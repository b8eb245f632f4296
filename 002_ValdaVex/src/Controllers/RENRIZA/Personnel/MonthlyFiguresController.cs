/*
 * Serves the monthly figures of a person under api/renriza/MonthlyFigures, with each month
 * identified by a composite key of person id, year and month. The list query hands the
 * repository's IQueryable to Ok, so it goes through the default output formatting. The
 * single-month, create, update and lock endpoints serialize with RenrizaJsonOptions.PascalCase
 * instead. Every action that changes data demands Write on personnel in addition to the
 * class-level Read. Lock and Unlock share one repository call, which takes the key list, a boolean
 * flag and the current user.
 */
using System.Linq;
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.MonthlyFigures;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Personnel
{
    /// <summary>
    /// Monatszahlen einer Person — siehe <see cref="IMonthlyFiguresRepository"/>.
    /// </summary>
    [Route("api/renriza/MonthlyFigures")]
    [Microsoft.AspNetCore.Http.Tags("Personnel")]
    [RequirePermission("personnel", AccessLevel.Read)]
    public class MonthlyFiguresController : BaseODataController
    {
        private readonly IMonthlyFiguresRepository monthlyFiguresService;

        public MonthlyFiguresController(IMonthlyFiguresRepository monthlyFiguresService)
        {
            this.monthlyFiguresService = monthlyFiguresService;
        }

        /// <summary>Monatszahlen einer Person.</summary>
        /// <param name="persId">Personal-ID.</param>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<MonthlyFiguresDto>), 200)]
        public ActionResult<IQueryable<MonthlyFiguresDto>> Get([FromQuery] string persId)
        {
            // The query is returned as IQueryable without being enumerated here, so any
            // enumeration happens later while the response is written. Unlike the other person
            // lists in this area, persId is not trimmed.
            return Ok(monthlyFiguresService.Get(persId));
        }

        /// <summary>Einzelner Monat.</summary>
        [HttpGet("{keyPersId}/{keyJahr:int}/{keyMonat:int}")]
        [ProducesResponseType(typeof(MonthlyFiguresDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Get([FromRoute] string keyPersId, [FromRoute] int keyJahr, [FromRoute] int keyMonat)
        {
            // The :int route constraints mean a non-numeric year or month does not match this
            // action at all, so only integer values reach this lookup.
            var row = await monthlyFiguresService.GetByKeyAsync(keyPersId, keyJahr, keyMonat);
            // The 404 response carries all three key parts, so the caller sees exactly which
            // person, year and month was missing.
            if (row == null) return RENRIZANotFound("MONTHLY_FIGURES", keyPersId, keyJahr, keyMonat);
            return new JsonResult(row, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>Neue Monatszahlen anlegen.</summary>
        [HttpPost]
        [RequirePermission("personnel", AccessLevel.Write)]
        [ProducesResponseType(typeof(MonthlyFiguresDto), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> Post([FromBody] MonthlyFiguresDto dto)
        {
            var user = GetCurrentUser();
            var created = await monthlyFiguresService.CreateAsync(dto, user);
            // Status 201 is set on the result object, so unlike PersonnelController no Location
            // header points to the new month.
            return new JsonResult(created, RenrizaJsonOptions.PascalCase) { StatusCode = 201 };
        }

        /// <summary>Bearbeitet einen Monat.</summary>
        [HttpPut("{keyPersId}/{keyJahr:int}/{keyMonat:int}")]
        [RequirePermission("personnel", AccessLevel.Write)]
        [ProducesResponseType(typeof(MonthlyFiguresDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> Put([FromRoute] string keyPersId, [FromRoute] int keyJahr, [FromRoute] int keyMonat, [FromBody] MonthlyFiguresDto dto)
        {
            var user = GetCurrentUser();
            // The route key and the body dto go to the repository as separate arguments, together
            // with the current user.
            var updated = await monthlyFiguresService.UpdateAsync(keyPersId, keyJahr, keyMonat, dto, user);
            return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
        }

        [HttpDelete("{keyPersId}/{keyJahr:int}/{keyMonat:int}")]
        [RequirePermission("personnel", AccessLevel.Write)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> Delete([FromRoute] string keyPersId, [FromRoute] int keyJahr, [FromRoute] int keyMonat)
        {
            await monthlyFiguresService.DeleteAsync(keyPersId, keyJahr, keyMonat);
            // This method only returns 204 once DeleteAsync completes; the declared 404 and 409
            // responses are not created here.
            return NoContent();
        }

        /// <summary>
        /// Monat(e) schließen. Body: Liste der zu schließenden Monate.
        /// </summary>
        [HttpPost("lock")]
        [RequirePermission("personnel", AccessLevel.Write)]
        [ProducesResponseType(typeof(global::System.Collections.Generic.List<MonthlyFiguresDto>), 200)]
        public async Task<ActionResult> Lock([FromBody] global::System.Collections.Generic.List<MonthlyFiguresKeyDto> keys)
        {
            // Passing true as the flag is the only thing that distinguishes this endpoint from
            // Unlock. The repository result is returned as is.
            var result = await monthlyFiguresService.SetLockAsync(keys, true, GetCurrentUser());
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>Monat(e) wieder öffnen.</summary>
        [HttpPost("unlock")]
        [RequirePermission("personnel", AccessLevel.Write)]
        [ProducesResponseType(typeof(global::System.Collections.Generic.List<MonthlyFiguresDto>), 200)]
        public async Task<ActionResult> Unlock([FromBody] global::System.Collections.Generic.List<MonthlyFiguresKeyDto> keys)
        {
            // This is the same call as Lock, but with the flag set to false, so the two endpoints
            // differ only in that argument.
            var result = await monthlyFiguresService.SetLockAsync(keys, false, GetCurrentUser());
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }
    }
}
