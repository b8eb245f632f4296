/*
 * Reads and replaces the account assignment rows of one person under
 * api/renriza/PersonnelAccountPlans, using IPersonnelAccountPlansRepository. There is no create or
 * delete for single rows. The only write is a Put that needs Write on personnel and hands the
 * complete row list to ReplaceAsync together with the current user.
 */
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
    /// Kontierung einer Person (vgl. <see cref="IPersonnelAccountPlansRepository"/>).
    /// </summary>
    [Route("api/renriza/PersonnelAccountPlans")]
    [Microsoft.AspNetCore.Http.Tags("Personnel")]
    [RequirePermission("personnel", AccessLevel.Read)]
    public class PersonnelAccountPlansController : BaseODataController
    {
        private readonly IPersonnelAccountPlansRepository accountPlans;

        public PersonnelAccountPlansController(IPersonnelAccountPlansRepository accountPlans)
        {
            this.accountPlans = accountPlans;
        }

        /// <summary>Alle Kontierungs-Zeilen einer Person.</summary>
        [HttpGet]
        [ProducesResponseType(typeof(global::System.Collections.Generic.List<PersonnelAccountPlanDto>), 200)]
        public async Task<ActionResult> Get([FromQuery] string persId)
        {
            // The query persId is trimmed before the lookup, so surrounding spaces do not change
            // which rows are found.
            var rows = await accountPlans.GetByPersonAsync(persId.Trim());
            return new JsonResult(rows, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Ersetzt die vollständige Kontierung einer Person.
        /// </summary>
        [HttpPut("{persId}")]
        [RequirePermission("personnel", AccessLevel.Write)]
        [ProducesResponseType(typeof(global::System.Collections.Generic.List<PersonnelAccountPlanDto>), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> Put([FromRoute] string persId, [FromBody] global::System.Collections.Generic.List<PersonnelAccountPlanDto> rows)
        {
            var user = GetCurrentUser();
            // Unlike Get, the route persId is passed on untrimmed. The whole body list goes to
            // ReplaceAsync in one call, and the rows it returns become the response.
            var replaced = await accountPlans.ReplaceAsync(persId, rows, user);
            return new JsonResult(replaced, RenrizaJsonOptions.PascalCase);
        }
    }
}
