/*
 * Manages two linked sets: the programs assigned directly to a person, and the menu groups coupled
 * to each program. The reads return a person's assignments, the full group catalog for selection,
 * or the groups of one program. The two PUTs each replace a whole list, either a person's programs
 * or a program's groups, and return what the repository gives back afterwards. All work is
 * delegated to the injected IPersonnelProgramGroupsRepository, and every response is serialized
 * with RenrizaJsonOptions.PascalCase. Both PUTs add an Edit requirement to the class-level EditOwn
 * one.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Personnel;
using ProgramGroupAssignmentDto = BeasBusiness.Models.Personnel.ProgramGroupAssignmentDto;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Personnel
{
    /// <summary>
    /// Programm- und Gruppenzuordnung einer Person: zugeordnete Programme,
    /// Gruppenkatalog und gekoppelte Gruppen je Programm.
    /// </summary>
    [Route("api/renriza/PersonnelProgramGroups")]
    [Tags("Personnel")]
    [RequirePermission("personnel", AccessLevel.EditOwn)]
    public class PersonnelProgramGroupsController : BaseODataController
    {
        private readonly IPersonnelProgramGroupsRepository programGroups;

        public PersonnelProgramGroupsController(IPersonnelProgramGroupsRepository programGroups)
        {
            this.programGroups = programGroups;
        }

        /// <summary>Einer Person direkt zugeordnete Programme</summary>
        [HttpGet]
        [ProducesResponseType(typeof(List<ProgramGroupAssignmentDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult> Get([FromQuery] string persId)
        {
            // persId is trimmed first, so a query value of " 42 " is looked up as "42".
            return new JsonResult(await programGroups.GetAssignmentsAsync(persId.Trim()), RenrizaJsonOptions.PascalCase);
        }

        /// <summary>Katalog der Gruppen für die Auswahl</summary>
        [HttpGet("Groups")]
        [ProducesResponseType(typeof(List<MenuGroupLookupDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult> GetGroups()
        {
            return new JsonResult(await programGroups.GetMenuGroupsAsync(), RenrizaJsonOptions.PascalCase);
        }

        /// <summary>Programmliste einer Person ersetzen</summary>
        [HttpPut("{persId}")]
        [RequirePermission("personnel", AccessLevel.Edit)]
        [ProducesResponseType(typeof(List<ProgramGroupAssignmentDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult> Put([FromRoute] string persId, [FromBody] List<ProgramGroupAssignmentDto> rows)
        {
            // Unlike the group replacement below, no current user is passed here; the repository
            // receives only the person key and the rows.
            var result = await programGroups.ReplaceAsync(persId, rows);

            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>Gekoppelte Gruppen eines Programms</summary>
        [HttpGet("Groups/{programId}")]
        [ProducesResponseType(typeof(List<MenuGroupLookupDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult> GetGroupsByProgram([FromRoute] string programId)
        {
            return new JsonResult(await programGroups.GetGroupsByProgramAsync(programId), RenrizaJsonOptions.PascalCase);
        }

        /// <summary>Gekoppelte Gruppen eines Programms ersetzen</summary>
        [HttpPut("Groups/{programId}")]
        [RequirePermission("personnel", AccessLevel.Edit)]
        [ProducesResponseType(typeof(List<MenuGroupLookupDto>), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<ActionResult> PutGroupsByProgram([FromRoute] string programId, [FromBody] List<MenuGroupLookupDto> rows)
        {
            string currentUser = GetCurrentUser();
            // The caller's identity goes along with the rows. The list returned is whatever the
            // repository yields after the replacement.
            var result = await programGroups.ReplaceGroupsByProgramAsync(programId, rows, currentUser);

            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }
    }
}
