using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Menu;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Menu;

/// <summary>
/// Admin CRUD for menu assignments: which preset applies to which target (user, group or the table-default slot).
/// </summary>
[Route("api/system/MenuAssignments")]
[Tags("Menu Assignments")]
[RequirePermission("menu-management", AccessLevel.Read)]
public class MenuAssignmentsController(IMenuAssignmentsRepository service) : BaseODataController
{
    /// <summary>
    /// Returns every assignment.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IReadOnlyList<MenuAssignmentDto>), 200)]
    public async Task<ActionResult> GetAll()
    {
        // Reading needs only menu-management Read, taken from the class-level permission.
        var list = await service.GetAllAsync();
        return new JsonResult(list, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Upserts an assignment. TargetType must be 'U', 'G' or 'D'.
    /// </summary>
    /// <remarks>
    /// Sample request:
    ///
    ///     PUT /api/system/MenuAssignments
    ///     {
    ///         "TargetType": "U",
    ///         "TargetId": "sample.user",
    ///         "PresetId": "sample-production",
    ///         "Priority": 300
    ///     }
    /// </remarks>
    [HttpPut]
    [RequirePermission("menu-management", AccessLevel.ReadWrite)]
    [ProducesResponseType(typeof(MenuAssignmentDto), 200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> Put([FromBody] MenuAssignmentDto dto)
    {
        // PresetId and TargetType are checked before trimming, so a whitespace-only value is
        // refused here.
        if (dto == null || string.IsNullOrWhiteSpace(dto.PresetId) || string.IsNullOrWhiteSpace(dto.TargetType))
            throw new ArgumentException("TargetType and PresetId are required.");

        // The value is normalized so that " u " and "U" store the same target type.
        var tt = dto.TargetType.Trim().ToUpperInvariant();
        if (tt != "U" && tt != "G" && tt != "D")
            throw new ArgumentException("TargetType must be 'U', 'G' or 'D'.");
        // Only user and group targets name a specific target. The default slot 'D' may leave
        // TargetId empty.
        if (tt != "D" && string.IsNullOrWhiteSpace(dto.TargetId))
            throw BeasBusiness.Others.Exceptions.FieldValidationException.Required(nameof(dto.TargetId));

        // A missing TargetId is stored as an empty string, which is how the default slot is keyed.
        var saved = await service.UpsertAsync(tt, dto.TargetId ?? "", dto.PresetId, dto.Priority);
        return new JsonResult(saved, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Removes an assignment by composite key.
    /// </summary>
    [HttpDelete]
    [RequirePermission("menu-management", AccessLevel.ReadWrite)]
    [ProducesResponseType(204)]
    public async Task<ActionResult> Delete([FromQuery] string? targetType, [FromQuery] string? targetId)
    {
        // Nulls become empty strings so the default slot can be removed with only targetType.
        // Unlike Put, targetType is passed as given, without trimming or upper-casing.
        await service.DeleteAsync(targetType ?? "", targetId ?? "");
        return NoContent();
    }
}
