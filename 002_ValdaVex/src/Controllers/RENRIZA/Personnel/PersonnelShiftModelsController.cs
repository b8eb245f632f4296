/*
 * Provides list, keyed read, create, update and delete for a person's regular shift models. Each
 * model is identified by the pair of person id and start date. Every action forwards to the
 * injected IPersonnelShiftModelsRepository, and the controller only turns the results into HTTP
 * responses: 404 for an empty keyed read, 201 with a location for a new row, 200 for an update and
 * 204 for a delete. Write actions add an Edit requirement to the class-level EditOwn one. Create
 * and update pass the current user to the repository; delete does not.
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
    /// Regelschichtmodelle einer Person.
    /// </summary>
    [Route("api/renriza/PersonnelShiftModels")]
    [Tags("Personnel")]
    [RequirePermission("personnel", AccessLevel.EditOwn)]
    public class PersonnelShiftModelsController : BaseODataController
    {
        private readonly IPersonnelShiftModelsRepository shiftModelsService;

        /// <summary>Initialisiert den Controller mit dem Repository</summary>
        public PersonnelShiftModelsController(IPersonnelShiftModelsRepository shiftModelsService)
        {
            this.shiftModelsService = shiftModelsService;
        }

        /// <summary>Liste der Schichtmodelle als Queryable</summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<PersonnelShiftModelDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<PersonnelShiftModelDto>> Get([FromQuery] string persId)
        {
            // The IQueryable goes to Ok without being enumerated, so the output formatter runs it
            // when the response is written.
            return Ok(shiftModelsService.Get(persId));
        }

        /// <summary>Schichtmodell per Schlüssel abrufen</summary>
        [HttpGet("{keyPersId}/{keyVonDatum}")]
        [ProducesResponseType(typeof(PersonnelShiftModelDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<PersonnelShiftModelDto>> Get([FromRoute] string keyPersId, [FromRoute] DateTime keyVonDatum)
        {
            var result = await shiftModelsService.GetByKeyAsync(keyPersId, keyVonDatum);
            // A null result is the only case turned into 404 here. RENRIZANotFound gets the code
            // PERSONNEL_SHIFT_MODEL and both key parts, in route order.
            if (result == null)
            {
                return RENRIZANotFound("PERSONNEL_SHIFT_MODEL", new object[] { keyPersId, keyVonDatum });
            }

            return Ok(result);
        }

        /// <summary>Schichtmodell anlegen</summary>
        [HttpPost]
        [RequirePermission("personnel", AccessLevel.Edit)]
        [ProducesResponseType(typeof(PersonnelShiftModelDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<ActionResult<PersonnelShiftModelDto>> Post([FromBody] PersonnelShiftModelDto dto)
        {
            string currentUser = GetCurrentUser();
            var created = await shiftModelsService.CreateAsync(dto, currentUser);

            // The anonymous object's property names must match the keyed Get's parameter names,
            // keyPersId and keyVonDatum. That match lets link generation pick that overload
            // instead of the list Get, so renaming either side breaks the Location header. The
            // values are taken from the created row, so the link reflects the key the repository
            // returned.
            return CreatedAtAction(nameof(Get), new { keyPersId = created.PersId, keyVonDatum = created.VonDatum }, created);
        }

        /// <summary>Schichtmodell aktualisieren</summary>
        [HttpPut("{keyPersId}/{keyVonDatum}")]
        [RequirePermission("personnel", AccessLevel.Edit)]
        [ProducesResponseType(typeof(PersonnelShiftModelDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<PersonnelShiftModelDto>> Put([FromRoute] string keyPersId, [FromRoute] DateTime keyVonDatum, [FromBody] PersonnelShiftModelDto dto)
        {
            string currentUser = GetCurrentUser();
            // The route pair selects the row and the body carries the new values; both go to
            // UpdateAsync as received.
            var updated = await shiftModelsService.UpdateAsync(keyPersId, keyVonDatum, dto, currentUser);

            return Ok(updated);
        }

        /// <summary>Schichtmodell löschen</summary>
        [HttpDelete("{keyPersId}/{keyVonDatum}")]
        [RequirePermission("personnel", AccessLevel.Edit)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult> Delete([FromRoute] string keyPersId, [FromRoute] DateTime keyVonDatum)
        {
            // NoContent is reached only when DeleteAsync completes. If it throws, the exception
            // propagates and no 204 is sent.
            await shiftModelsService.DeleteAsync(keyPersId, keyVonDatum);

            return NoContent();
        }
    }
}
