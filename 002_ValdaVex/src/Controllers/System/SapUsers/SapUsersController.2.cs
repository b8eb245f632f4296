using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.SapUser;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Routing.Controllers;
using Microsoft.AspNetCore.OData.Routing.Attributes;

namespace ValdaVex.Controllers.System.SapUsers;

/// <summary>
/// Read-only gateway into the SAP B1 user model. Exposes the SAP users
/// (<see cref="SapUserListDto"/>), the SAP user groups
/// (<see cref="SapUserGroupDto"/>) and the users' group memberships.
/// </summary>
[Route("api/system/SapUsers")]
[Tags("SapUsers")]
[RequirePermission("admin.users", BeasBusiness.Models.Permission.AccessLevel.Read)]
public class SapUsersController : BaseODataController
{
    private readonly ISapUsersRepository sapUsers;

    public SapUsersController(ISapUsersRepository sapUsers)
    {
        this.sapUsers = sapUsers;
    }

    /// <summary>List every SAP user.</summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<SapUserListDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<SapUserListDto>> Get()
    {
        // The queryable is returned unmaterialized so the OData layer can apply filter, sort and
        // paging before it runs; materializing here would load every user.
        return Ok(sapUsers.Get());
    }

    /// <summary>
    /// One SAP user, serialized with <see cref="RenrizaJsonOptions.PascalCase"/>.
    /// Returns 404 when the user does not exist.
    /// </summary>
    [HttpGet("{userId:int}")]
    [ProducesResponseType(typeof(SapUserListDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<SapUserListDto>> GetByUserId([FromRoute] short userId, CancellationToken ct)
    {
        // The route constraint accepts any int, but binding into a short fails for ids outside the
        // short range, so such ids never reach the repository.
        var user = await sapUsers.GetByUserIdAsync(userId, ct);
        // Only a missing user yields 404; a found user is written with PascalCase names rather
        // than the default OData casing.
        return user is null
            ? RENRIZANotFound("SapUser", ("UserId", userId))
            : new JsonResult(user, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>All group memberships of one SAP user — may be empty.</summary>
    [HttpGet("{userId:int}/groups")]
    [ProducesResponseType(typeof(List<SapUserGroupDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<SapUserGroupDto>>> GetMemberships([FromRoute] short userId, CancellationToken ct)
    {
        // An unknown user and a user without groups both come back as an empty list with 200,
        // never 404.
        var memberships = await sapUsers.GetMembershipsAsync(userId, ct);
        return new JsonResult(memberships, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Every membership of every SAP user — one roundtrip instead of one
    /// call per user.
    /// </summary>
    [HttpGet("memberships")]
    [ProducesResponseType(typeof(List<SapUserMembershipDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<SapUserMembershipDto>>> GetAllMemberships(CancellationToken ct)
    {
        // One query for all users, so a user list screen can join memberships client-side without
        // a call per row.
        var memberships = await sapUsers.GetAllMembershipsAsync(ct);
        return new JsonResult(memberships, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// The catalog of user groups (<see cref="SapUserGroupDto"/>), for
    /// pickers or display.
    /// </summary>
    [HttpGet("groups")]
    [ProducesResponseType(typeof(IQueryable<SapUserGroupDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<SapUserGroupDto>> GetGroups()
    {
        // Left as a queryable for OData composition, like the user list.
        return Ok(sapUsers.GetGroups());
    }
}
