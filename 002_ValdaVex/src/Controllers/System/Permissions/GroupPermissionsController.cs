using System.Collections.Generic;
using System.Linq;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.System.Permissions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;


namespace ValdaVex.Controllers.System.Permissions;

/// <summary>
/// Grades de permissão por grupo (<c>SAP_PERMISSION</c>, chave <c>(GroupId, PermissionEntityName)</c>).
/// Cobre o tab "Permissões" do formulário: carga das permissões de um ou vários grupos,
/// upsert, cópia entre grupos e remoção.
/// </summary>
[Route("api/system/GroupPermissions")]
[Tags("GroupPermissions")]
public class GroupPermissionsController : BaseODataController
{
    /// <summary>
    /// Upsert, copy and delete all go through this repository. The controller adds no validation of
    /// its own, so 400 responses can only come from model binding or from the repository.
    /// </summary>
    private readonly IGroupPermissionsRepository groupPermissions;

    public GroupPermissionsController(IGroupPermissionsRepository groupPermissions)
    {
        this.groupPermissions = groupPermissions;
    }

    /// <summary>Global read-only grid (admins auditing all permissions).</summary>
    [HttpGet]
    [RequirePermission("admin.groups", AccessLevel.Read)]
    [ProducesResponseType<IQueryable<GroupPermissionDto>>(StatusCodes.Status200OK)]
    public ActionResult<IQueryable<GroupPermissionDto>> Get()
        => Ok(groupPermissions.Get());

    /// <summary>Carrega as permissões de um grupo.</summary>
    [HttpGet("by-group/{groupId:int}")]
    [RequirePermission("admin.groups", AccessLevel.Read)]
    [ProducesResponseType<List<GroupPermissionDto>>(StatusCodes.Status200OK)]
    public async Task<ActionResult<List<GroupPermissionDto>>> GetByGroup(
        [FromRoute] short groupId, CancellationToken ct)
        => new JsonResult(await groupPermissions.Get()
                                                .Where(g => g.GroupId == groupId)
                                                .ToListAsync(ct), RenrizaJsonOptions.PascalCase);

    /// <summary>
    /// Constrói matriz de permissões para vários grupos (para cálculo de interseção).
    /// </summary>
    /// <remarks>
    /// Aceita body com array de IDs de grupos. Retorna todas as permissões de todos
    /// os grupos solicitados para cálculo client-side de interseção.
    /// </remarks>
    [HttpPost("by-groups")]
    [RequirePermissionAny(AccessLevel.Read, "admin.users", "admin.groups")]
    [ProducesResponseType<List<GroupPermissionDto>>(StatusCodes.Status200OK)]
    public async Task<ActionResult<List<GroupPermissionDto>>> GetByGroups(
        [FromBody] short[] groupIds, CancellationToken ct)
    {
        // An empty array matches no rows and returns an empty list. Duplicate ids change nothing
        // because Contains only tests membership. The whole result comes back unpaged for the
        // client to intersect.
        var perms = await groupPermissions.Get()
            .Where(g => groupIds.Contains(g.GroupId))
            .ToListAsync(ct);
        // Pages managing users also need this endpoint, which is why it accepts admin.users or
        // admin.groups at Read. The single-group routes require admin.groups.
        return new JsonResult(perms, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Carrega a entrada de um par (grupo, entidade) específico.</summary>
    [HttpGet("{groupId:int}/{permissionCode}")]
    [RequirePermission("admin.groups", AccessLevel.Read)]
    [ProducesResponseType<GroupPermissionDto>(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<GroupPermissionDto>> GetByKey(
        [FromRoute] short groupId, [FromRoute] string permissionCode, CancellationToken ct)
    {
        // The key is (GroupId, PermissionEntityName). permissionCode is passed as the entity name,
        // and a null result becomes a 404 naming both parts.
        var dto = await groupPermissions.GetByKeyAsync(groupId, permissionCode, ct);
        return dto is null ? RENRIZANotFound("GROUP_PERMISSION", groupId, permissionCode) : new JsonResult(dto, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Cria ou atualiza uma permissão.
    /// </summary>
    [HttpPut]
    [RequirePermission("admin.groups", AccessLevel.ReadWrite)]
    [ProducesResponseType<GroupPermissionDto>(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<GroupPermissionDto>> Upsert(
        [FromBody] GroupPermissionDto dto, CancellationToken ct)
        => new JsonResult(await groupPermissions.UpsertAsync(dto, ct), RenrizaJsonOptions.PascalCase);

    /// <summary>
    /// Copia as permissões de um grupo origem para os N grupos destinos.
    /// </summary>
    [HttpPost("copy")]
    [RequirePermission("admin.groups", AccessLevel.ReadWrite)]
    [ProducesResponseType<PermissionCopyResultDto>(StatusCodes.Status200OK)]
    public async Task<ActionResult> Copy(
        [FromBody] GroupPermissionCopyRequestDto request, CancellationToken ct)
        => new JsonResult(await groupPermissions.CopyAsync(request.SourceGroupId, request.TargetGroupIds, ct), RenrizaJsonOptions.PascalCase);

    /// <summary>
    /// Remove uma permissão.
    /// </summary>
    [HttpDelete("{groupId:int}/{permissionCode}")]
    [RequirePermission("admin.groups", AccessLevel.ReadWrite)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> Delete(
        [FromRoute] short groupId, [FromRoute] string permissionCode, CancellationToken ct)
    {
        // DeleteAsync returns false when nothing matched that pair, so deleting an absent entry
        // gives 404, not 204.
        var deleted = await groupPermissions.DeleteAsync(groupId, permissionCode, ct);
        // The error names both key parts, so the client can tell which pair was missing.
        return deleted ? NoContent() : RENRIZANotFound("GROUP_PERMISSION", groupId, permissionCode);
    }
}
