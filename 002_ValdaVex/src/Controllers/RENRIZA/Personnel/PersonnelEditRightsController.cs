/*
 * Serves one person's edit-rights list over HTTP. A GET reads the list for a persId. A second GET
 * supplies the user lookup for choosing who receives a right. A PUT hands the whole new list to
 * the repository and returns the list it gives back. Every action delegates to the injected
 * IPersonnelEditRightsRepository, and the controller keeps no state between requests. The
 * class-level EditOwn requirement covers all three actions, and the PUT also carries an Edit
 * requirement.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Personnel
{
    /// <summary>
    /// Bearbeitungsrechte einer Person. Das Ergebnis ersetzt die Rechte-Liste
    /// der Person.
    /// </summary>
    [Route("api/renriza/PersonnelEditRights")]
    [Tags("Personnel")]
    [RequirePermission("personnel", AccessLevel.EditOwn)]
    public class PersonnelEditRightsController : BaseODataController
    {
        private readonly IPersonnelEditRightsRepository editRights;

        public PersonnelEditRightsController(IPersonnelEditRightsRepository editRights)
        {
            this.editRights = editRights;
        }

        /// <summary>Bearbeitungsrechte einer Person</summary>
        [HttpGet]
        [ProducesResponseType(typeof(List<PersonnelEditRightDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult> Get([FromQuery] string persId)
        {
            // The persId query value is trimmed before the lookup, so the repository gets "42" for
            // " 42 ". The JsonResult uses RenrizaJsonOptions.PascalCase in place of the
            // application's default serializer settings.
            return new JsonResult(await editRights.GetByPersonAsync(persId.Trim()), RenrizaJsonOptions.PascalCase);
        }

        /// <summary>Benutzer-Nachschlag für die Berechtigungsnehmer-Auswahl</summary>
        [HttpGet("Users")]
        [ProducesResponseType(typeof(List<PersonnelUserLookupDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult> GetUsers()
        {
            return new JsonResult(await editRights.GetUserLookupAsync(), RenrizaJsonOptions.PascalCase);
        }

        /// <summary>Rechteliste ersetzen</summary>
        [HttpPut("{persId}")]
        [RequirePermission("personnel", AccessLevel.Edit)]
        [ProducesResponseType(typeof(List<PersonnelEditRightDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<ActionResult> Put([FromRoute] string persId, [FromBody] List<PersonnelEditRightDto> rows)
        {
            // The user from GetCurrentUser goes to ReplaceAsync together with the rows. This
            // method itself sets none of the declared 400, 404 or 409 responses.
            string currentUser = GetCurrentUser();
            var result = await editRights.ReplaceAsync(persId, rows, currentUser);

            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }
    }
}
