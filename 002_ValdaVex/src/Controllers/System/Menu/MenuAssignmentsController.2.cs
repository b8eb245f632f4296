/*
 * Lists and edits menu preset assignments through the assignments repository. The whole controller
 * carries a menu-management Read requirement, and Put and Delete also carry a Write requirement.
 * Put validates and normalizes the assignment before it upserts. Delete passes its query values
 * through unchanged.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Menu;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Menu;

[Route("api/system/MenuAssignments")]
[Tags("Menu Assignments")]
[RequirePermission("menu-management", AccessLevel.Read)]
public class MenuAssignmentsController : BaseODataController
{
    private readonly IMenuAssignmentsRepository service;

    public MenuAssignmentsController(IMenuAssignmentsRepository service)
    {
        this.service = service;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IReadOnlyList<MenuAssignmentDto>), 200)]
    public async Task<ActionResult> GetAll()
    {
        var result = await service.GetAllAsync();
        return new JsonResult(result, ValdaVex.Others.Shared.RenrizaJsonOptions.PascalCase);
    }

    [HttpPut]
    [RequirePermission("menu-management", AccessLevel.Write)]
    [ProducesResponseType(typeof(MenuAssignmentDto), 200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> Put([FromBody] MenuAssignmentDto dto)
    {
        // PresetId and TargetType must both be non-blank before any other check runs, and a
        // missing body is rejected here too.
        if (dto == null || string.IsNullOrWhiteSpace(dto.PresetId) || string.IsNullOrWhiteSpace(dto.TargetType))
            return BadRequest(new { error = "TargetType and PresetId are required." });

        // Trimming and upper-casing turn ' g ' into 'G', and only this normalized value is passed
        // to the repository.
        var targetType = dto.TargetType.Trim().ToUpperInvariant();
        if (targetType != "U" && targetType != "G" && targetType != "D")
            return BadRequest(new { error = "TargetType must be 'U', 'G' or 'D'." });

        // A 'D' assignment needs no TargetId, so for that type a null TargetId is sent as an empty
        // string.
        if (targetType != "D" && string.IsNullOrWhiteSpace(dto.TargetId))
            return BadRequest(new { error = "TargetId is required for user/group assignments." });

        var result = await service.UpsertAsync(targetType, dto.TargetId ?? "", dto.PresetId, dto.Priority);
        return new JsonResult(result, ValdaVex.Others.Shared.RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete]
    [RequirePermission("menu-management", AccessLevel.Write)]
    [ProducesResponseType(204)]
    public async Task<ActionResult> Delete([FromQuery] string targetType, [FromQuery] string targetId)
    {
        // Null query values become empty strings, so the repository always receives non-null
        // arguments.
        await service.DeleteAsync(targetType ?? "", targetId ?? "");
        return NoContent();
    }
}
