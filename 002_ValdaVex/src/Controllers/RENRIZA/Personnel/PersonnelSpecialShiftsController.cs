/*
 * Offers the same five operations for a person's special shifts. Here each row is keyed by person
 * id and a date id. The list read returns the repository's IQueryable as is. A keyed read that
 * yields null becomes a RENRIZA-style 404. A create answers 201 with a link built from the stored
 * row, an update answers 200 with the repository's result, and a delete answers 204. All
 * persistence sits in the injected IPersonnelSpecialShiftsRepository. Write actions also require
 * Edit on top of the class-level EditOwn. Only create and update hand the current user on.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Personnel
{
    /// <summary>
    /// Spezialschichten einer Person.
    /// </summary>
    [Route("api/renriza/PersonnelSpecialShifts")]
    [Tags("Personnel")]
    [RequirePermission("personnel", AccessLevel.EditOwn)]
    public class PersonnelSpecialShiftsController : BaseODataController
    {
        private readonly IPersonnelSpecialShiftsRepository specialShiftsService;

        /// <summary>Initialisiert den Controller mit dem Repository</summary>
        public PersonnelSpecialShiftsController(IPersonnelSpecialShiftsRepository specialShiftsService)
        {
            this.specialShiftsService = specialShiftsService;
        }

        /// <summary>Liste der Spezialschichten als Queryable</summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<PersonnelSpecialShiftDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<PersonnelSpecialShiftDto>> Get([FromQuery] string persId)
        {
            // Ok passes the unenumerated IQueryable on, so the query runs while the formatter
            // writes the response, using default serializer settings.
            return Ok(specialShiftsService.Get(persId));
        }

        /// <summary>Spezialschicht per Schlüssel abrufen</summary>
        [HttpGet("{keyPersId}/{keyDatumId}")]
        [ProducesResponseType(typeof(PersonnelSpecialShiftDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<PersonnelSpecialShiftDto>> Get([FromRoute] string keyPersId, [FromRoute] DateTime keyDatumId)
        {
            var result = await specialShiftsService.GetByKeyAsync(keyPersId, keyDatumId);
            // Only a null result produces 404 here. The error code PERSONNEL_SPECIAL_SHIFT is sent
            // with both key parts as its arguments, person id first.
            if (result == null)
            {
                return RENRIZANotFound("PERSONNEL_SPECIAL_SHIFT", new object[] { keyPersId, keyDatumId });
            }

            return Ok(result);
        }

        /// <summary>Spezialschicht anlegen</summary>
        [HttpPost]
        [RequirePermission("personnel", AccessLevel.Edit)]
        [ProducesResponseType(typeof(PersonnelSpecialShiftDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<ActionResult<PersonnelSpecialShiftDto>> Post([FromBody] PersonnelSpecialShiftDto dto)
        {
            string currentUser = GetCurrentUser();
            var created = await specialShiftsService.CreateAsync(dto, currentUser);

            // The names keyPersId and keyDatumId must equal the keyed Get's parameter names.
            // Without that match, link generation cannot target that overload and the Location
            // header is lost. Both values come from the created row, so the link carries the key
            // the repository stored, which may differ from the posted one.
            return CreatedAtAction(nameof(Get), new { keyPersId = created.PersId, keyDatumId = created.DatumId }, created);
        }

        /// <summary>Spezialschicht aktualisieren</summary>
        [HttpPut("{keyPersId}/{keyDatumId}")]
        [RequirePermission("personnel", AccessLevel.Edit)]
        [ProducesResponseType(typeof(PersonnelSpecialShiftDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<PersonnelSpecialShiftDto>> Put([FromRoute] string keyPersId, [FromRoute] DateTime keyDatumId, [FromBody] PersonnelSpecialShiftDto dto)
        {
            string currentUser = GetCurrentUser();
            // The row is chosen by the route pair, and the body supplies the new values.
            // UpdateAsync receives both together with the current user.
            var updated = await specialShiftsService.UpdateAsync(keyPersId, keyDatumId, dto, currentUser);

            return Ok(updated);
        }

        /// <summary>Spezialschicht löschen</summary>
        [HttpDelete("{keyPersId}/{keyDatumId}")]
        [RequirePermission("personnel", AccessLevel.Edit)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult> Delete([FromRoute] string keyPersId, [FromRoute] DateTime keyDatumId)
        {
            // No user is passed on delete. The 204 is returned only after DeleteAsync finishes
            // without throwing.
            await specialShiftsService.DeleteAsync(keyPersId, keyDatumId);

            return NoContent();
        }
    }
}
