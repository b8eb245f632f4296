using System.Text.Json;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Menu;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Menu;

/// <summary>
/// Consumer-side endpoint serving the navigation tree for the authenticated user.
/// Resolves, at request time, the cascade override → group → default preset + localization overlay.
/// </summary>
[Route("api/system/MainMenu")]
[Tags("Main Menu")]
public class MainMenuController(IMenuResolutionService resolution) : BaseODataController
{
    /// <summary>
    /// Returns the resolved effective menu for the current user with the localization overlay applied.
    /// </summary>
    [HttpGet("effective")]
    [ProducesResponseType(typeof(EffectiveMenuDto), 200)]
    public async Task<ActionResult> GetEffective()
    {
        // The menu is always resolved for the caller. No user can be passed in, so this endpoint
        // cannot read another user's menu.
        var username = GetCurrentUser();
        // The override, group and default cascade and the localization overlay are applied per
        // request, so a change to an assignment shows up on the next call.
        var effective = await resolution.ResolveForUserAsync(username);
        return new JsonResult(effective, RenrizaJsonOptions.PascalCase);
    }
}
