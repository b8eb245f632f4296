/*
 * Exposes the system permission catalog over HTTP. Each action passes its input to the injected
 * permissions repository and returns what comes back, so validation, conflict detection and
 * persistence all happen there. The class-level attribute asks for read access on any one of three
 * codes for every action, and the three write actions also carry their own write requirement on
 * admin.permissions. Listing first awaits a registry step and then hands back the repository's
 * query. Results other than the list are written as JsonResult with the PascalCase options.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.System.Permissions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Routing.Controllers;
using Microsoft.AspNetCore.OData.Routing.Attributes;

namespace ValdaVex.Controllers.System.Permissions;

/// <summary>
/// CRUD over the system permission catalog. Reading requires read access
/// to any of the permission-management verbs (<c>admin.permissions</c>,
/// <c>admin.users</c> or <c>admin.groups</c>); creating, updating and
/// deleting require write access to <c>admin.permissions</c>.
/// </summary>
[Route("api/system/Permissions")]
[Tags("Permissions")]
[RequirePermissionAny(
    AccessLevel.Read,
    "admin.permissions",
    "admin.users",
    "admin.groups")]
public class PermissionsController : BaseODataController
{
    /// <summary>
    /// Repository that does all reads and writes. This class keeps no state of its own beyond it.
    /// </summary>
    private readonly IPermissionsRepository permissions;

    public PermissionsController(IPermissionsRepository permissions)
    {
        this.permissions = permissions;
    }

    /// <summary>All permissions. OData-composable.</summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<PermissionDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<IQueryable<PermissionDto>>> Get(CancellationToken ct)
    {
        // Awaited before Get() is called, so the registry step finishes before the query is built.
        // The returned IQueryable is not materialised here, so OData query options and enumeration
        // run later against it.
        await this.permissions.EnsureRegistryEntriesAsync(ct);
        return this.Ok(this.permissions.Get());
    }

    /// <summary>Create a permission.</summary>
    [HttpPost]
    [RequirePermission("admin.permissions", AccessLevel.Write)]
    [ProducesResponseType(typeof(PermissionDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<PermissionDto>> Post([FromBody] PermissionDto dto, CancellationToken ct)
    {
        var created = await this.permissions.CreateAsync(dto, ct);
        // JsonResult would answer 200 by default, so 201 is set explicitly for a successful
        // create.
        return new JsonResult(created, RenrizaJsonOptions.PascalCase) { StatusCode = StatusCodes.Status201Created };
    }

    /// <summary>Update a permission.</summary>
    [HttpPut("{code}")]
    [RequirePermission("admin.permissions", AccessLevel.Write)]
    [ProducesResponseType(typeof(PermissionDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<PermissionDto>> Put(
        [FromRoute] string code, [FromBody] PermissionDto dto, CancellationToken ct)
    {
        // The route code is passed as its own argument beside the body dto. The repository
        // receives both and decides which code identifies the row.
        var updated = await this.permissions.UpdateAsync(code, dto, ct);
        return new JsonResult(updated, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Delete a permission; returns 404 when it does not exist.
    /// </summary>
    [HttpDelete("{code}")]
    [RequirePermission("admin.permissions", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<IActionResult> Delete([FromRoute] string code, CancellationToken ct)
    {
        var removed = await this.permissions.DeleteAsync(code, ct);
        // DeleteAsync returning false means no row was removed. That becomes a 404 naming the
        // code, while true gives an empty 204.
        if (!removed)
        {
            return this.RENRIZANotFound("Permission", ("Code", code));
        }

        return this.NoContent();
    }
}
