using System.Linq;
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.System.Permissions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Routing.Controllers;
using Microsoft.AspNetCore.OData.Routing.Attributes;
using Microsoft.EntityFrameworkCore;

namespace ValdaVex.Controllers.System.Permissions;

/// <summary>
/// Group permission overrides — one override is a
/// <c>(GroupId, PermissionCode)</c> pair. Reading requires read access to
/// group management, writing requires write access.
/// </summary>
[Route("api/system/GroupPermissions")]
[Tags("GroupPermissions")]
public class GroupPermissionsController : BaseODataController
{
    private readonly IGroupPermissionsRepository groupPermissions;

    public GroupPermissionsController(IGroupPermissionsRepository groupPermissions)
    {
        this.groupPermissions = groupPermissions;
    }

    /// <summary>
    /// List the (group, permission) overrides. Read-only view; requires
    /// read access to group management.
    /// </summary>
    [HttpGet]
    [RequirePermission("admin.groups", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [ProducesResponseType(typeof(IQueryable<GroupPermissionDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<GroupPermissionDto>> Get()
    {
        // Returned as a queryable so OData options are applied to the query itself, not to a
        // loaded list.
        return Ok(groupPermissions.Get());
    }

    /// <summary>All overrides of one group.</summary>
    [HttpGet("by-group/{groupId:int}")]
    [RequirePermission("admin.groups", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [ProducesResponseType(typeof(List<GroupPermissionDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<GroupPermissionDto>>> GetByGroup([FromRoute] short groupId, CancellationToken ct)
    {
        // Materialized here, so OData query options are not applied to this route; an unknown
        // group gives an empty list, not 404.
        var rows = await groupPermissions.Get().Where(g => g.GroupId == groupId).ToListAsync(ct);
        return new JsonResult(rows, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Read-only bulk lookup of group permissions for a set of group ids.
    /// Returns the same DTOs as the single group lookup, but POST avoids
    /// putting an unbounded id list in the URL/query string.
    /// </summary>
    [HttpPost("by-groups")]
    [RequirePermissionAny(BeasBusiness.Models.Permission.AccessLevel.Read, "admin.users", "admin.groups")]
    [ProducesResponseType(typeof(List<GroupPermissionDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<GroupPermissionDto>>> GetByGroups([FromBody] short[] groupIds, CancellationToken ct)
    {
        // A null or missing body is treated as no ids, which gives an empty result instead of an
        // exception inside the query.
        var ids = groupIds ?? Array.Empty<short>();
        // The id array becomes an IN list in SQL; duplicate ids do not duplicate rows, since each
        // stored row is matched once.
        var rows = await groupPermissions.Get()
            .Where(g => ids.Contains(g.GroupId))
            .ToListAsync(ct);
        return new JsonResult(rows, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Access of a group for one permission.</summary>
    [HttpGet("{groupId:int}/{permissionCode}")]
    [RequirePermission("admin.groups", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [ProducesResponseType(typeof(GroupPermissionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<GroupPermissionDto>> GetByKey(
        [FromRoute] short groupId, [FromRoute] string permissionCode, CancellationToken ct)
    {
        // Both parts of the key must match; a group that exists but has no override for this code
        // still yields 404.
        var dto = await groupPermissions.GetByKeyAsync(groupId, permissionCode, ct);
        return dto is null
            ? RENRIZANotFound("GroupPermission", ("GroupId", groupId), ("PermissionCode", permissionCode))
            : new JsonResult(dto, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Sets the access for this (group, permission) pair.
    /// </summary>
    [HttpPut]
    [RequirePermission("admin.groups", BeasBusiness.Models.Permission.AccessLevel.Write)]
    [ProducesResponseType(typeof(GroupPermissionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<GroupPermissionDto>> Upsert([FromBody] GroupPermissionDto dto, CancellationToken ct)
    {
        // Insert or update by the (GroupId, PermissionCode) key, so sending the same body twice
        // leaves one row.
        var updated = await groupPermissions.UpsertAsync(dto, ct);
        return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Copies a source group's authorizations onto the target groups.
    /// </summary>
    [HttpPost("copy")]
    [RequirePermission("admin.groups", BeasBusiness.Models.Permission.AccessLevel.Write)]
    [ProducesResponseType(typeof(PermissionCopyResultDto), StatusCodes.Status200OK)]
    public async Task<ActionResult> Copy([FromBody] GroupPermissionCopyRequestDto request, CancellationToken ct)
    {
        // The request body is dereferenced directly, so a null body fails here rather than
        // returning 400; what is copied and counted is decided by the repository.
        var result = await groupPermissions.CopyAsync(request.SourceGroupId, request.TargetGroupIds, ct);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Removes one (group, permission) override. Requires write access to
    /// group management; returns 404 when nothing was removed.
    /// </summary>
    [HttpDelete("{groupId:int}/{permissionCode}")]
    [RequirePermission("admin.groups", BeasBusiness.Models.Permission.AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> Delete(
        [FromRoute] short groupId, [FromRoute] string permissionCode, CancellationToken ct)
    {
        // The repository reports whether a row was removed; a second delete of the same pair
        // therefore returns 404.
        var removed = await groupPermissions.DeleteAsync(groupId, permissionCode, ct);
        if (!removed)
        {
            return RENRIZANotFound("GroupPermission", ("GroupId", groupId), ("PermissionCode", permissionCode));
        }

        // 204 with no body, so clients should not expect the deleted DTO back.
        return NoContent();
    }
}
