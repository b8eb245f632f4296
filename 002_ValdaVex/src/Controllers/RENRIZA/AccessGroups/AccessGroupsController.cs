/*
 * Serves the list of access groups, read through the bill-of-material headers repository rather
 * than a dedicated one. The class attribute names Read access for both the bill-of-materials and
 * routing-headers scopes, and there are no write actions.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.AccessGroup;
using BeasBusiness.Models.Permission;
using Permission = BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.AccessGroups;

/// <summary>
/// Retrieve existing Access Groups for frontend display.
/// </summary>
[Tags("Bill of Material Headers")]
[RequirePermissionAny(Permission.AccessLevel.Read, Permission.Scope.BillOfMaterials, Permission.Scope.RoutingHeaders)]
[Route("api/renriza/AccessGroups")]
public class AccessGroupsController : BaseODataController
{
    private readonly IBillOfMaterialHeadersRepository headersWithAccessGroups;

    public AccessGroupsController(IBillOfMaterialHeadersRepository headersWithAccessGroups)
    {
        this.headersWithAccessGroups = headersWithAccessGroups;
    }

    /// <summary>
    /// Get all existing access groups
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<AccessGroupDto>), 200)]
    public ActionResult<IQueryable<AccessGroupDto>> Get()
    {
        // The repository's access-group query is returned without being enumerated here.
        return Ok(headersWithAccessGroups.GetAccessGroups());
    }
}
