using BeasBusiness.Models.Menu;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Integration.CrossDb;
using ValdaVex.Others.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Query;
using System.Text;

namespace ValdaVex.Controllers.System.Menu;

[Route("api/system/MenuPresets")]
[Tags("Menu Presets")]
// Menu presets contain default layout+sidebar JSON that governs every
// user's UI. Only callers who can manage the menus themselves should be
// able to change them — enforce against the `menu-management` permission.
[RequirePermission("menu-management", AccessLevel.ReadOnly)]
public class MenuPresetsController : BaseODataController
{
    /// <summary>
    /// Menu-management read access is enforced on the whole class; the write endpoints below raise
    /// it to read-write.
    /// </summary>
    private readonly IMenuPresetsRepository service;
    public MenuPresetsController(IMenuPresetsRepository service) => this.service = service;

    // Hard ceiling on a single incoming JSON blob — bounds DB row growth and
    // stops a misbehaving client from turning the preset table into a
    // storage abuse vector.
    private const int MaxConfigJsonBytes = 256 * 1024;

    /// <summary>
    /// Returns every preset; only callers with at least read-only menu-management access reach
    /// this.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IReadOnlyList<MenuPresetDto>), 200)]
    public async Task<ActionResult> GetAll()
    {
        var result = await service.GetAllAsync();
        // PascalCase matches the C# DTO property names so frontend's
        // response.Name / response.UpdatedAt / response.UpdatedBy reads
        // work without bespoke camelCase deserialise options.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("{presetId}")]
    [ProducesResponseType(typeof(MenuPresetDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> GetById(string presetId)
    {
        // Null from the repository means no preset has that id, which becomes a 404 rather than an
        // empty body.
        var result = await service.GetByIdAsync(presetId);
        if (result == null) return NotFound();
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpPut("{presetId}")]
    // Saving menus needs editor-level access — viewers with Menu Management
    // view-only access can read the GET endpoints but not overwrite presets.
    [RequirePermission("menu-management", AccessLevel.ReadWrite)]
    [ProducesResponseType(typeof(MenuPresetDto), 200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> Put(string presetId, [FromBody] MenuPresetDto? dto)
    {
        // A missing body and a blank name are both rejected here, so the repository never receives
        // a null dto or nameless preset.
        if (dto == null || string.IsNullOrWhiteSpace(dto.Name))
            return BadRequest(new { error = "Name is required." });
        // A null ConfigJson is stored as an empty string, so the upsert always gets a non-null
        // value.
        var configJson = dto.ConfigJson ?? "";
        // The cap counts UTF-8 bytes, not characters: 100,000 three-byte characters are 300,000
        // bytes and fail the 262,144-byte limit.
        if (Encoding.UTF8.GetByteCount(configJson) > MaxConfigJsonBytes)
            return BadRequest(new { error = $"ConfigJson exceeds {MaxConfigJsonBytes} bytes." });
        // UpdatedBy comes from the authenticated user, never from the request body.
        var updatedBy = GetCurrentUser();
        var result = await service.UpsertAsync(presetId, dto.Name, configJson, updatedBy);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("{presetId}")]
    [RequirePermission("menu-management", AccessLevel.ReadWrite)]
    [ProducesResponseType(204)]
    public async Task<ActionResult> Delete(string presetId)
    {
        // Returns 204 whatever DeleteAsync finds, so deleting an unknown id looks the same as a
        // successful delete.
        await service.DeleteAsync(presetId);
        return NoContent();
    }
}
