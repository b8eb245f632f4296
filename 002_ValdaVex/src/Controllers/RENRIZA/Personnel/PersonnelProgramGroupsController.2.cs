/*
 * Manages program-group assignments from two sides: per person, which menu groups a person is
 * assigned, and per program, which menu groups a program belongs to. Person routes use {persId},
 * while program routes sit under the literal Groups segment. GET Groups on its own returns every
 * menu group as a lookup. All results go out as JSON with the shared PascalCase options.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Personnel;

[Route("api/renriza/PersonnelProgramGroups")]
[Tags("Personnel")]
[RequirePermission("personnel", AccessLevel.Read)]
public class PersonnelProgramGroupsController : BaseODataController
{
    private readonly IPersonnelProgramGroupsRepository programGroups;

    public PersonnelProgramGroupsController(IPersonnelProgramGroupsRepository programGroups)
    {
        this.programGroups = programGroups;
    }

    [HttpGet]
    [ProducesResponseType(typeof(List<ProgramGroupAssignmentDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult> Get([FromQuery] string persId)
        => new JsonResult(await programGroups.GetAssignmentsAsync(persId.Trim()), RenrizaJsonOptions.PascalCase);

    [HttpGet("Groups")]
    [ProducesResponseType(typeof(List<MenuGroupLookupDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult> GetGroups()
        => new JsonResult(await programGroups.GetMenuGroupsAsync(), RenrizaJsonOptions.PascalCase);

    [HttpPut("{persId}")]
    [RequirePermission("personnel", AccessLevel.Write)]
    [ProducesResponseType(typeof(List<ProgramGroupAssignmentDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Put([FromRoute] string persId, [FromBody] List<ProgramGroupAssignmentDto> rows)
    {
        // ReplaceAsync receives no user id, unlike ReplaceGroupsByProgramAsync below, and persId
        // is passed untrimmed. Besides success, only 404 is listed for this route.
        var result = await programGroups.ReplaceAsync(persId, rows);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("Groups/{programId}")]
    [ProducesResponseType(typeof(List<MenuGroupLookupDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult> GetGroupsByProgram([FromRoute] string programId)
        => new JsonResult(await programGroups.GetGroupsByProgramAsync(programId), RenrizaJsonOptions.PascalCase);

    [HttpPut("Groups/{programId}")]
    [RequirePermission("personnel", AccessLevel.Write)]
    [ProducesResponseType(typeof(List<MenuGroupLookupDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult> PutGroupsByProgram([FromRoute] string programId, [FromBody] List<MenuGroupLookupDto> rows)
    {
        var userId = GetCurrentUser();
        // The caller's id travels with the rows, so the repository knows who made the change. The
        // response is whatever list ReplaceGroupsByProgramAsync returns.
        var result = await programGroups.ReplaceGroupsByProgramAsync(programId, rows, userId);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
