/*
 * Serves the permission catalog over HTTP. The class-level attribute requires Read on any of three
 * admin permissions for every action, and each write action also requires admin.permissions at
 * ReadWrite. Every action hands its work to the injected repository. Create and update return
 * PascalCase JSON, with create setting status 201. The grid returns the repository query through
 * Ok so OData options can compose over it, and delete maps the repository's boolean to 204 or
 * not-found.
 */
using System.Linq;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.System.Permissions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;


namespace ValdaVex.Controllers.System.Permissions;

/// <summary>
/// Registry CRUD para o catálogo das entidades/ações que o sistema sabe autorizar.
/// 4 endpoints (grid, criar, atualizar, remover). Leitura gateada por <c>admin.permissions</c>,
/// <c>admin.users</c> ou <c>admin.groups</c>, escrita somente por <c>admin.permissions</c>.
/// </summary>
[Route("api/system/Permissions")]
[Tags("Permissions")]
[RequirePermissionAny(AccessLevel.Read, "admin.permissions", "admin.users", "admin.groups")]
public class PermissionsController : BaseODataController
{
    private readonly IPermissionsRepository permissions;

    public PermissionsController(IPermissionsRepository permissions)
    {
        this.permissions = permissions;
    }

    /// <summary>Todas as permissões cadastradas (OData composable — grid + dropdowns).</summary>
    [HttpGet]
    [ProducesResponseType<IQueryable<PermissionDto>>(StatusCodes.Status200OK)]
    public async Task<ActionResult<IQueryable<PermissionDto>>> Get(CancellationToken ct)
    {
        // The registry step completes before the query below is created, and the request's
        // cancellation token is passed through, so a cancelled request stops here without
        // querying.
        await permissions.EnsureRegistryEntriesAsync(ct);
        // The IQueryable is returned unexecuted, so OData filtering, sorting and paging are
        // applied to it before any rows are read.
        return Ok(permissions.Get());
    }

    /// <summary>Cria uma nova entrada no catálogo de permissões.</summary>
    [HttpPost]
    [RequirePermission("admin.permissions", AccessLevel.ReadWrite)]
    [ProducesResponseType<PermissionDto>(StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<PermissionDto>> Post(
        [FromBody] PermissionDto dto, CancellationToken ct)
        => new JsonResult(await permissions.CreateAsync(dto, ct), RenrizaJsonOptions.PascalCase) { StatusCode = StatusCodes.Status201Created };

    /// <summary>Atualiza uma entrada do catálogo.</summary>
    [HttpPut("{code}")]
    [RequirePermission("admin.permissions", AccessLevel.ReadWrite)]
    [ProducesResponseType<PermissionDto>(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<PermissionDto>> Put(
        [FromRoute] string code, [FromBody] PermissionDto dto, CancellationToken ct)
        => new JsonResult(await permissions.UpdateAsync(code, dto, ct), RenrizaJsonOptions.PascalCase);

    /// <summary>
    /// Deleta uma entrada do catálogo.
    /// </summary>
    [HttpDelete("{code}")]
    [RequirePermission("admin.permissions", AccessLevel.ReadWrite)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<IActionResult> Delete([FromRoute] string code, CancellationToken ct)
    {
        // The repository answers with a boolean rather than throwing when no catalog entry has
        // this code.
        var deleted = await permissions.DeleteAsync(code, ct);
        // A false result becomes a not-found response naming the entity and code; true yields 204
        // with no body.
        return deleted ? NoContent() : RENRIZANotFound("PERMISSION", code);
    }
}
