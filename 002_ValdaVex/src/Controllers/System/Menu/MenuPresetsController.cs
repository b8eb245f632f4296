/*
 * Manages named menu presets. Anyone with read access on menu-management can list and fetch them,
 * while saving and deleting need the Edit level set on those actions. A save checks that a name is
 * present and that the config JSON stays within a byte limit, then passes the route id, name, JSON
 * and current user to the repository.
 */
using System.Text;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Menu;
using BeasBusiness.Models.Permission;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Menu;

[Route("api/system/MenuPresets")]
[Tags("Menu Presets")]
[RequirePermission("menu-management", AccessLevel.ReadOnly)]
public class MenuPresetsController : BaseODataController
{
    /// <summary>
    /// 256 * 1024 = 262,144 bytes, counted in UTF-8 rather than characters: 150,000 'é' characters
    /// take 300,000 bytes and are rejected, while the same number of ASCII letters passes.
    /// </summary>
    private const int MaxConfigJsonBytes = 256 * 1024;

    private readonly IMenuPresetsRepository service;

    public MenuPresetsController(IMenuPresetsRepository service)
    {
        this.service = service;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IReadOnlyList<MenuPresetDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult> GetAll()
    {
        var items = await service.GetAllAsync();
        return new JsonResult(items, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("{presetId}")]
    [ProducesResponseType(typeof(MenuPresetDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> GetById(string presetId)
    {
        var preset = await service.GetByIdAsync(presetId);
        // A null preset becomes 404; a found one is written as PascalCase JSON.
        return preset is null ? NotFound() : new JsonResult(preset, RenrizaJsonOptions.PascalCase);
    }

    [HttpPut("{presetId}")]
    [RequirePermission("menu-management", AccessLevel.Edit)]
    [ProducesResponseType(typeof(MenuPresetDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult> Put(string presetId, [FromBody] MenuPresetDto dto)
    {
        if (dto == null || string.IsNullOrWhiteSpace(dto.Name))
        {
            throw FieldValidationException.Required(nameof(MenuPresetDto.Name));
        }

        // A null ConfigJson is saved as an empty string rather than rejected.
        var configJson = dto.ConfigJson ?? "";
        if (Encoding.UTF8.GetByteCount(configJson) > MaxConfigJsonBytes)
        {
            throw new ArgumentException($"ConfigJson exceeds {MaxConfigJsonBytes} bytes.");
        }

        var userId = GetCurrentUser();
        // The preset id comes from the route, so the route decides which preset is written.
        var saved = await service.UpsertAsync(presetId, dto.Name, configJson, userId);
        return new JsonResult(saved, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("{presetId}")]
    [RequirePermission("menu-management", AccessLevel.Edit)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    public async Task<ActionResult> Delete(string presetId)
    {
        await service.DeleteAsync(presetId);
        return NoContent();
    }
}
