/*
 * Exposes one GET endpoint: it takes the caller's user name from the base controller, asks the
 * menu resolution service for that user's effective menu, and returns the result as PascalCase
 * JSON.
 */
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Menu;

/// <summary>
/// Returns the effective menu for the authenticated user.
/// </summary>
[Route("api/system/MainMenu")]
[Tags("Main Menu")]
public class MainMenuController : BaseODataController
{
    private readonly IMenuResolutionService resolution;

    public MainMenuController(IMenuResolutionService resolution)
    {
        this.resolution = resolution;
    }

    [HttpGet("effective")]
    [ProducesResponseType(typeof(BeasBusiness.Models.Menu.EffectiveMenuDto), 200)]
    public async Task<ActionResult> GetEffective()
    {
        var usrName = GetCurrentUser();
        // Resolution is left entirely to the service; this controller adds no filtering of its
        // own.
        var result = await resolution.ResolveForUserAsync(usrName);
        return new JsonResult(result, ValdaVex.Others.Shared.RenrizaJsonOptions.PascalCase);
    }
}
