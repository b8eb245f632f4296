/*
 * Exposes the per-user permission rows through read, upsert, copy and delete endpoints. Reads
 * require admin.users at Read level and changes require it at Write level. Each action delegates
 * to the user permissions repository. Results are written with the PascalCase JSON options, except
 * for the unfiltered list, which goes through Ok. Rows are identified by a user id and a
 * permission code together.
 */
using ValdaVex.Controllers;
using ValdaVex.Controllers.System.Permissions;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.System.Permissions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;


namespace ValdaVex.Controllers.System.Permissions
{
    [Route("api/system/UserPermissions")]
    [Tags("UserPermissions")]
    public class UserPermissionsController : BaseODataController
    {
        private readonly IUserPermissionsRepository userPermissions;
        public UserPermissionsController(IUserPermissionsRepository userPermissions)
        {
            this.userPermissions = userPermissions;
        }

        [HttpGet]
        [RequirePermission("admin.users", AccessLevel.Read)]
        [ProducesResponseType(typeof(IQueryable<UserPermissionDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<UserPermissionDto>> Get()
            => Ok(this.userPermissions.Get());

        [HttpGet("by-user/{userId:int}")]
        [RequirePermission("admin.users", AccessLevel.Read)]
        [ProducesResponseType(typeof(List<UserPermissionDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult<List<UserPermissionDto>>> GetByUser([FromRoute] short userId, CancellationToken ct)
        {
            // The user filter is part of the query before ToListAsync, so only that user's rows
            // are loaded. An unknown user gives an empty list with 200, not 404.
            var rows = await this.userPermissions.Get()
                .Where(u => u.UserId == userId)
                .ToListAsync(ct);
            return new JsonResult(rows, RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("{userId:int}/{permissionCode}")]
        [RequirePermission("admin.users", AccessLevel.Read)]
        [ProducesResponseType(typeof(UserPermissionDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<UserPermissionDto>> GetByKey([FromRoute] short userId, [FromRoute] string permissionCode, CancellationToken ct)
        {
            // Both route values together form the key. A null result means no row exists for that
            // pair.
            var row = await this.userPermissions.GetByKeyAsync(userId, permissionCode, ct);
            // Responds through the base RENRIZANotFound helper with the entity name and both key
            // parts.
            if (row is null) return RENRIZANotFound("USER_PERMISSION", userId, permissionCode);
            return new JsonResult(row, RenrizaJsonOptions.PascalCase);
        }

        [HttpPut]
        [RequirePermission("admin.users", AccessLevel.Write)]
        [ProducesResponseType(typeof(UserPermissionDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status403Forbidden)]
        public async Task<ActionResult<UserPermissionDto>> Upsert([FromBody] UserPermissionDto dto, CancellationToken ct)
        {
            // The body goes to UpsertAsync unchanged, so the repository decides between insert and
            // update. Its returned row is what the client sees.
            var result = await this.userPermissions.UpsertAsync(dto, ct);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpPost("copy")]
        [RequirePermission("admin.users", AccessLevel.Write)]
        [ProducesResponseType(typeof(PermissionCopyResultDto), StatusCodes.Status200OK)]
        public async Task<ActionResult> Copy([FromBody] UserPermissionCopyRequestDto request, CancellationToken ct)
        {
            // The source id and the target id list are passed to the repository in one call. Its
            // PermissionCopyResultDto is returned unchanged.
            var result = await this.userPermissions.CopyAsync(request.SourceUserId, request.TargetUserIds, ct);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpDelete("{userId:int}/{permissionCode}")]
        [RequirePermission("admin.users", AccessLevel.Write)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<IActionResult> Delete([FromRoute] short userId, [FromRoute] string permissionCode, CancellationToken ct)
        {
            // DeleteAsync reports whether a row was removed for that user and code pair.
            var deleted = await this.userPermissions.DeleteAsync(userId, permissionCode, ct);
            // False gives the same not-found response as GetByKey. True gives 204 with no body.
            if (!deleted) return RENRIZANotFound("USER_PERMISSION", userId, permissionCode);
            return NoContent();
        }
    }
}
