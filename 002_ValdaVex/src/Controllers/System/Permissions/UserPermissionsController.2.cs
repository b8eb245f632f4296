/*
 * Manages per-user permission overrides keyed by the pair (UserId, PermissionCode). The repository
 * does all storage work, and this class turns its results into HTTP responses. There is no
 * class-level requirement. Each action declares its own: read access on admin.users for the
 * lookups, and write access for upsert, copy and delete. The full list is returned as an
 * unmaterialised query for OData composition. The per-user and per-key lookups are materialised
 * and serialized with the PascalCase options.
 */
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
/// User permission overrides — one override is a
/// <c>(UserId, PermissionCode)</c> pair. Reading requires read access to
/// user management, writing requires write access.
/// </summary>
[Route("api/system/UserPermissions")]
[Tags("UserPermissions")]
public class UserPermissionsController : BaseODataController
{
    /// <summary>
    /// Single dependency and only shared state, used by every action.
    /// </summary>
    private readonly IUserPermissionsRepository userPermissions;

    public UserPermissionsController(IUserPermissionsRepository userPermissions)
    {
        this.userPermissions = userPermissions;
    }

    /// <summary>
    /// List the (user, permission) overrides. Admin read-only view.
    /// </summary>
    [HttpGet]
    [RequirePermission("admin.users", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [ProducesResponseType(typeof(IQueryable<UserPermissionDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<UserPermissionDto>> Get()
    {
        // Returned without ToList, so paging and filtering from the request are applied to the
        // repository's query afterwards.
        return Ok(userPermissions.Get());
    }

    /// <summary>All overrides of one user.</summary>
    [HttpGet("by-user/{userId:int}")]
    [RequirePermission("admin.users", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [ProducesResponseType(typeof(List<UserPermissionDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<UserPermissionDto>>> GetByUser([FromRoute] short userId, CancellationToken ct)
    {
        // The filter is added to the repository query before ToListAsync, so it runs as part of
        // that query. A user with no overrides gets an empty list and 200, not 404.
        var rows = await userPermissions.Get().Where(u => u.UserId == userId).ToListAsync(ct);
        return new JsonResult(rows, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Access of one user for one permission.</summary>
    [HttpGet("{userId:int}/{permissionCode}")]
    [RequirePermission("admin.users", BeasBusiness.Models.Permission.AccessLevel.Read)]
    [ProducesResponseType(typeof(UserPermissionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<UserPermissionDto>> GetByKey(
        [FromRoute] short userId, [FromRoute] string permissionCode, CancellationToken ct)
    {
        var dto = await userPermissions.GetByKeyAsync(userId, permissionCode, ct);
        // A null from GetByKeyAsync means no override exists for this pair. That produces a 404
        // that names both key parts.
        return dto is null
            ? RENRIZANotFound("UserPermission", ("UserId", userId), ("PermissionCode", permissionCode))
            : new JsonResult(dto, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Sets the access for this (user, permission) pair.
    /// </summary>
    [HttpPut]
    [RequirePermission("admin.users", BeasBusiness.Models.Permission.AccessLevel.Write)]
    [ProducesResponseType(typeof(UserPermissionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    public async Task<ActionResult<UserPermissionDto>> Upsert([FromBody] UserPermissionDto dto, CancellationToken ct)
    {
        // The route has no key, so both key parts travel in the body. The repository chooses
        // between insert and update and returns the stored row, which is echoed back.
        var updated = await userPermissions.UpsertAsync(dto, ct);
        return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Copies a source user's authorizations onto the target users.
    /// </summary>
    [HttpPost("copy")]
    [RequirePermission("admin.users", BeasBusiness.Models.Permission.AccessLevel.Write)]
    [ProducesResponseType(typeof(PermissionCopyResultDto), StatusCodes.Status200OK)]
    public async Task<ActionResult> Copy([FromBody] UserPermissionCopyRequestDto request, CancellationToken ct)
    {
        // Source and target ids are read from the body as given. The repository performs the copy
        // and builds the result dto returned to the caller.
        var result = await userPermissions.CopyAsync(request.SourceUserId, request.TargetUserIds, ct);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Removes one (user, permission) override. Requires write access to
    /// user management; returns 404 when nothing was removed.
    /// </summary>
    [HttpDelete("{userId:int}/{permissionCode}")]
    [RequirePermission("admin.users", BeasBusiness.Models.Permission.AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> Delete(
        [FromRoute] short userId, [FromRoute] string permissionCode, CancellationToken ct)
    {
        var removed = await userPermissions.DeleteAsync(userId, permissionCode, ct);
        // False means nothing matched the pair, so the caller gets 404 instead of 204.
        if (!removed)
        {
            return RENRIZANotFound("UserPermission", ("UserId", userId), ("PermissionCode", permissionCode));
        }

        return NoContent();
    }
}
