/*
 * Exposes the error messages recorded for one person and runs the check that produces them. GET
 * returns the protocol entries for a persId. POST {persId}/Check runs the check through the
 * repository and answers with the error count it reports. Both actions forward the request's
 * cancellation token to the repository. Check adds an Edit requirement to the class-level EditOwn
 * one.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.BeasProtokoll;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Personnel
{
    /// <summary>
    /// Fehler-Detailblock einer Person: die Meldungen des letzten Checks aus
    /// dem Fehlerprotokoll. Read-only außer der Ausführung des Checks selbst.
    /// </summary>
    [Route("api/renriza/PersonnelErrors")]
    [Tags("Personnel")]
    [RequirePermission("personnel", AccessLevel.EditOwn)]
    public class PersonnelErrorsController : BaseODataController
    {
        private readonly IPersonnelErrorsRepository errors;

        public PersonnelErrorsController(IPersonnelErrorsRepository errors)
        {
            this.errors = errors;
        }

        /// <summary>Fehler einer Person (letzter Check)</summary>
        [HttpGet]
        [ProducesResponseType(typeof(List<BeasProtokollDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult> Get([FromQuery] string persId, CancellationToken cancellationToken = default)
        {
            // The token lets the repository stop the read once the request is aborted.
            return new JsonResult(await errors.GetByPersonAsync(persId, cancellationToken), RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Personenstamm prüfen und die Anzahl der Fehler zurückgeben.
        /// </summary>
        [HttpPost("{persId}/Check")]
        [RequirePermission("personnel", AccessLevel.Edit)]
        [ProducesResponseType(typeof(int), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult> Check([FromRoute] string persId, CancellationToken cancellationToken = default)
        {
            // The count is written as a bare JSON number, for example 3 for three messages, not
            // wrapped in an object.
            int count = await errors.CheckAsync(persId, GetCurrentUser(), cancellationToken);

            return new JsonResult(count, RenrizaJsonOptions.PascalCase);
        }
    }
}
