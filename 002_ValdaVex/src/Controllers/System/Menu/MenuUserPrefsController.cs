/*
 * Stores one menu override JSON per user. The routes take no user id; each action uses
 * GetCurrentUser. Get returns 204 when nothing is saved, put saves the override within a size
 * limit, and delete removes it.
 */
using System.Text;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Menu;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Menu;

[Route("api/system/MenuUserPrefs")]
[Tags("Menu User Prefs")]
public class MenuUserPrefsController : BaseODataController
{
    /// <summary>
    /// 64 * 1024 = 65,536 UTF-8 bytes. For example, 40,000 three-byte characters make 120,000 bytes
    /// and are rejected.
    /// </summary>
    private const int MaxOverrideJsonBytes = 64 * 1024;

    private readonly IMenuUserPrefsRepository service;

    public MenuUserPrefsController(IMenuUserPrefsRepository service)
    {
        this.service = service;
    }

    [HttpGet("current")]
    [ProducesResponseType(typeof(MenuUserPrefDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    public async Task<ActionResult> GetCurrent()
    {
        var userId = GetCurrentUser();
        var pref = await service.GetByUserAsync(userId);
        // When no preference is saved, the answer is 204 with no body rather than 404.
        return pref is null ? NoContent() : new JsonResult(pref, RenrizaJsonOptions.PascalCase);
    }

    [HttpPut("current")]
    [ProducesResponseType(typeof(MenuUserPrefDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult> PutCurrent([FromBody] MenuUserPrefDto dto)
    {
        var userId = GetCurrentUser();
        // A null body or a null OverrideJson is stored as an empty string.
        var overrideJson = dto?.OverrideJson ?? "";

        if (Encoding.UTF8.GetByteCount(overrideJson) > MaxOverrideJsonBytes)
        {
            throw new ArgumentException($"OverrideJson exceeds {MaxOverrideJsonBytes} bytes.");
        }

        var saved = await service.UpsertAsync(userId, overrideJson);
        return new JsonResult(saved, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("current")]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    public async Task<ActionResult> DeleteCurrent()
    {
        var userId = GetCurrentUser();
        // Returns 204 once the repository call completes.
        await service.DeleteByUserAsync(userId);
        return NoContent();
    }
}
