using System.Linq;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.SapUser;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;


namespace ValdaVex.Controllers.System.SapUsers;

/// <summary>
/// Read-only list of <c>SAP_USER_GROUPS</c> (roleta de grupos na page de permissões).
/// A grade de permissões em si é <c>GroupPermissionsController</c>.
/// Requer <c>admin.groups ≥ READ</c>.
/// </summary>
[Route("api/system/SapUserGroups")]
[Tags("SapUserGroups")]
[RequirePermission("admin.groups", AccessLevel.Read)]
public class SapUserGroupsController : BaseODataController
{
    private readonly ISapUsersRepository sapUsers;

    public SapUserGroupsController(ISapUsersRepository sapUsers)
    {
        this.sapUsers = sapUsers;
    }

    /// <summary>Todos os grupos de usuário ativos, para a roleta de seleção.</summary>
    [HttpGet]
    [ProducesResponseType<IQueryable<SapUserGroupDto>>(StatusCodes.Status200OK)]
    public ActionResult<IQueryable<SapUserGroupDto>> Get()
        => Ok(sapUsers.GetGroups());

    /// <summary>Um grupo pelo id.</summary>
    [HttpGet("{groupId:int}")]
    [ProducesResponseType<SapUserGroupDto>(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<SapUserGroupDto>> GetById(
        [FromRoute] short groupId, CancellationToken ct)
    {
        // Reusing the list query means a single lookup sees the same rows as the selection list,
        // so a group missing from that query gets a 404 here.
        var dto = await sapUsers.GetGroups()
                                .FirstOrDefaultAsync(g => g.GroupId == groupId, ct);
        // A single group is written through JsonResult with PascalCase options, not through the
        // OData pipeline that shapes the list endpoint. Clients see the same property casing
        // either way.
        return dto is null ? RENRIZANotFound("SAP_USER_GROUP", groupId) : new JsonResult(dto, RenrizaJsonOptions.PascalCase);
    }
}
