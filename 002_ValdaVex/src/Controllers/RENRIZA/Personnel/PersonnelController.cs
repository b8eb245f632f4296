/*
 * Provides create, read, update and delete of person master records under api/renriza/Personnel,
 * keyed by a string id and delegated to IPersonnelRepository. Unlike the other personnel
 * controllers here, results go out through Ok and CreatedAtAction, and so through the default
 * output formatting rather than RenrizaJsonOptions.PascalCase. The single-record read and the
 * update carry the same OptimisticConcurrency argument, so keep the two matched when changing
 * either.
 */
using System.Linq;
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Personnel
{
    /// <summary>
    /// Personalstamm — lese- und schreibbar.
    /// </summary>
    [Route("api/renriza/Personnel")]
    [Microsoft.AspNetCore.Http.Tags("Personnel")]
    [RequirePermission("personnel", AccessLevel.Read)]
    public class PersonnelController : BaseODataController
    {
        private readonly IPersonnelRepository personnelService;

        /// <summary>Konstruktor</summary>
        public PersonnelController(IPersonnelRepository personnelService)
        {
            this.personnelService = personnelService;
        }

        /// <summary>Geladene Daten der Personnel</summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<PersonnelDto>), 200)]
        public ActionResult<IQueryable<PersonnelDto>> Get()
        {
            // The repository query is handed to Ok without being enumerated here.
            return Ok(personnelService.Get());
        }

        /// <summary>Lädt einen einzelnen Datensatz</summary>
        [HttpGet("{key}")]
        [OptimisticConcurrency("BEAS_PERS")]
        [ProducesResponseType(typeof(PersonnelDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<PersonnelDto>> Get([FromRoute] string key)
        {
            // The key is trimmed for this lookup, but the 404 response reports the key exactly as
            // it was received.
            var dto = await personnelService.GetByKeyAsync(key.Trim());
            if (dto == null) return RENRIZANotFound("PERSONNEL", key);
            return Ok(dto);
        }

        /// <summary>Neue Datensätze erstellen (optional mit <paramref name="copyFrom"/>)</summary>
        [HttpPost]
        [RequirePermission("personnel", AccessLevel.Write)]
        [ProducesResponseType(typeof(PersonnelDto), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult<PersonnelDto>> Post([FromBody] PersonnelDto dto, [FromQuery] string copyFrom = null)
        {
            var user = GetCurrentUser();
            // copyFrom is optional and defaults to null. It is forwarded to the repository beside
            // the dto and the current user.
            var created = await personnelService.CreateAsync(dto, user, copyFrom);
            // CreatedAtAction targets the Get overload that has a key parameter and fills that key
            // with the new PersId. The resulting Location header therefore addresses the created
            // record.
            return CreatedAtAction(nameof(Get), new { key = created.PersId }, created);
        }

        /// <summary>Datensätze aktualisieren</summary>
        [HttpPut("{key}")]
        [RequirePermission("personnel", AccessLevel.Write)]
        [OptimisticConcurrency("BEAS_PERS")]
        [ProducesResponseType(typeof(PersonnelDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult<PersonnelDto>> Put([FromRoute] string key, [FromBody] PersonnelDto dto)
        {
            var user = GetCurrentUser();
            // Unlike the single-record Get, the route key is passed to the repository untrimmed.
            var updated = await personnelService.UpdateAsync(key, dto, user);
            return Ok(updated);
        }

        /// <summary>Datensatz löschen</summary>
        [HttpDelete("{key}")]
        [RequirePermission("personnel", AccessLevel.Write)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            await personnelService.DeleteAsync(key);
            // This method only returns 204 once DeleteAsync completes; the declared 404 and 409
            // responses are not produced here.
            return NoContent();
        }
    }
}
