/*
 * Lets each signed-in user read, replace or clear their own menu override JSON. The row is always
 * keyed by the user name from GetCurrentUser, never by anything in the request.
 */
using BeasBusiness.Models.Menu;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Integration.CrossDb;
using ValdaVex.Others.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Text;

namespace ValdaVex.Controllers.System.Menu;

[Route("api/system/MenuUserPrefs")]
[Tags("Menu User Prefs")]
// No `[RequirePermission]` here — every user can read and write their own
// pref row, keyed by the current user.
public class MenuUserPrefsController : BaseODataController
{
    private readonly IMenuUserPrefsRepository service;
    public MenuUserPrefsController(IMenuUserPrefsRepository service) => this.service = service;

    // Caps a single user's override at 64 KB to bound DB row growth from a
    // misbehaving client.
    private const int MaxOverrideJsonBytes = 64 * 1024;

    [HttpGet("current")]
    [ProducesResponseType(typeof(MenuUserPrefDto), 200)]
    [ProducesResponseType(204)]
    public async Task<ActionResult> GetCurrent()
    {
        var username = GetCurrentUser();
        var result = await service.GetByUserAsync(username);
        // A user with no saved override gets a 204 with no body rather than a 404.
        if (result == null) return NoContent();
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPut("current")]
    [ProducesResponseType(typeof(MenuUserPrefDto), 200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> PutCurrent([FromBody] MenuUserPrefDto? dto)
    {
        var username = GetCurrentUser();
        // A missing body or a null OverrideJson becomes an empty string, which is stored rather
        // than rejected.
        var overrideJson = dto?.OverrideJson ?? "";
        // The limit counts UTF-8 bytes, not characters: 65,536 bytes passes, while 30,000
        // three-byte characters (90,000 bytes) are rejected.
        if (Encoding.UTF8.GetByteCount(overrideJson) > MaxOverrideJsonBytes)
            return BadRequest(new { error = $"OverrideJson exceeds {MaxOverrideJsonBytes} bytes." });
        var result = await service.UpsertAsync(username, overrideJson);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("current")]
    [ProducesResponseType(204)]
    public async Task<ActionResult> DeleteCurrent()
    {
        var username = GetCurrentUser();
        // Returns 204 whether or not a row existed, as long as DeleteByUserAsync does not throw.
        await service.DeleteByUserAsync(username);
        return NoContent();
    }
}
