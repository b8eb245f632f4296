using System.Linq;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.SapUser;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;


namespace ValdaVex.Controllers.System.SapUsers;

/// <summary>
/// Administração de usuários SAP — <c>SAP_USERS</c> e seus memberships em grupos.
/// Endpoints de leitura: grid, perfil, grupos do usuário, todos os pares usuário↔grupo
/// e lista de grupos. Todo acesso requer <c>admin.users</c>.
/// </summary>
[Route("api/system/SapUsers")]
[Tags("SapUsers")]
[RequirePermission("admin.users", AccessLevel.Read)]
public class SapUsersController : BaseODataController
{
    private readonly ISapUsersRepository sapUsers;

    public SapUsersController(ISapUsersRepository sapUsers)
    {
        this.sapUsers = sapUsers;
    }

    /// <summary>Lista todos os usuários SAP ativos para o grid (OData composable).</summary>
    [HttpGet]
    [ProducesResponseType<IQueryable<SapUserListDto>>(StatusCodes.Status200OK)]
    public ActionResult<IQueryable<SapUserListDto>> Get()
        => Ok(sapUsers.Get());

    /// <summary>Perfil de um usuário pelo id (page de perfil).</summary>
    [HttpGet("{userId:int}")]
    [ProducesResponseType<SapUserListDto>(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<SapUserListDto>> GetByUserId(
        [FromRoute] short userId, CancellationToken ct)
    {
        // A null result from the repository is the only case mapped to 404. This action adds no
        // other existence check.
        var dto = await sapUsers.GetByUserIdAsync(userId, ct);
        // Like the other single-item reads, the profile is written with PascalCase options instead
        // of returning the DTO directly.
        return dto is null ? RENRIZANotFound("SAP_USER", userId) : new JsonResult(dto, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>Grupos aos quais um usuário pertence (page de perfil).</summary>
    [HttpGet("{userId:int}/groups")]
    [ProducesResponseType<List<SapUserGroupDto>>(StatusCodes.Status200OK)]
    public async Task<ActionResult<List<SapUserGroupDto>>> GetMemberships(
        [FromRoute] short userId, CancellationToken ct)
        => new JsonResult(await sapUsers.GetMembershipsAsync(userId, ct), RenrizaJsonOptions.PascalCase);

    /// <summary>Todos os pares usuário↔grupo.</summary>
    [HttpGet("memberships")]
    [ProducesResponseType<List<SapUserMembershipDto>>(StatusCodes.Status200OK)]
    public async Task<ActionResult<List<SapUserMembershipDto>>> GetAllMemberships(
        CancellationToken ct)
        => new JsonResult(await sapUsers.GetAllMembershipsAsync(ct), RenrizaJsonOptions.PascalCase);

    /// <summary>Todos os grupos de usuário ativos, para a roleta de seleção.</summary>
    [HttpGet("groups")]
    [ProducesResponseType<IQueryable<SapUserGroupDto>>(StatusCodes.Status200OK)]
    public ActionResult<IQueryable<SapUserGroupDto>> GetGroups()
        => Ok(sapUsers.GetGroups());
}
