/*
 * Exposes a person's account-plan rows over HTTP: one action lists them for a person and another
 * replaces the whole set. Both call the injected repository and write the result as JSON with the
 * shared PascalCase options.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Personnel;

[Route("api/renriza/PersonnelAccountPlans")]
[Tags("Personnel")]
[RequirePermission("personnel", AccessLevel.Read)]
public class PersonnelAccountPlansController : BaseODataController
{
    private readonly IPersonnelAccountPlansRepository accountPlans;

    public PersonnelAccountPlansController(IPersonnelAccountPlansRepository accountPlans)
    {
        this.accountPlans = accountPlans;
    }

    [HttpGet]
    [ProducesResponseType(typeof(List<PersonnelAccountPlanDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult> Get([FromQuery] string persId)
        => new JsonResult(await accountPlans.GetByPersonAsync(persId.Trim()), RenrizaJsonOptions.PascalCase);

    [HttpPut("{persId}")]
    [RequirePermission("personnel", AccessLevel.Write)]
    [ProducesResponseType(typeof(List<PersonnelAccountPlanDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult> Put([FromRoute] string persId, [FromBody] List<PersonnelAccountPlanDto> rows)
    {
        var userId = GetCurrentUser();
        // The full submitted list goes to ReplaceAsync with the caller's user id. The route persId
        // is passed as received, without the trimming Get applies.
        var result = await accountPlans.ReplaceAsync(persId, rows, userId);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
