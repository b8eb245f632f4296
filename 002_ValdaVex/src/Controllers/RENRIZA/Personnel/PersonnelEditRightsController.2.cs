/*
 * Reads and replaces the edit-rights rows attached to one person, and serves a lookup list of
 * users to choose from when assigning those rights. Every action calls the injected repository and
 * writes JSON with the shared PascalCase options.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Others.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Personnel;

[Route("api/renriza/PersonnelEditRights")]
[Tags("Personnel")]
[RequirePermission("personnel", AccessLevel.Read)]
public class PersonnelEditRightsController : BaseODataController
{
    private readonly IPersonnelEditRightsRepository editRights;

    public PersonnelEditRightsController(IPersonnelEditRightsRepository editRights)
    {
        this.editRights = editRights;
    }

    [HttpGet]
    [ProducesResponseType(typeof(List<PersonnelEditRightDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult> Get([FromQuery] string persId)
        => new JsonResult(await editRights.GetByPersonAsync(persId.Trim()), RenrizaJsonOptions.PascalCase);

    [HttpGet("Users")]
    [ProducesResponseType(typeof(List<PersonnelUserLookupDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult> GetUsers()
        => new JsonResult(await editRights.GetUserLookupAsync(), RenrizaJsonOptions.PascalCase);

    [HttpPut("{persId}")]
    [RequirePermission("personnel", AccessLevel.Write)]
    [ProducesResponseType(typeof(List<PersonnelEditRightDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult> Put([FromRoute] string persId, [FromBody] List<PersonnelEditRightDto> rows)
    {
        var userId = GetCurrentUser();
        // The submitted rows replace the person's set in one call, together with the current
        // user's id. persId reaches the repository untrimmed.
        var result = await editRights.ReplaceAsync(persId, rows, userId);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
