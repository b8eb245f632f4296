/*
 * Exposes two read-only OData endpoints, one for resource allocations and one for resource
 * calendars, each returning its repository's Get() result unchanged. Each controller receives its
 * repository through constructor injection and keeps it in a readonly field. The two classes share
 * no state and need no call order, but they are guarded differently.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ResourceGroups;

/// <summary>
/// Allocations are checked with RequirePermissionAny, which takes a Read level and the two names
/// resources and tools. The calendars controller below names only resources through
/// RequirePermission.
/// </summary>
[Route("api/renriza/ResourceAllocations")]
[Microsoft.AspNetCore.Http.Tags("ResourceAllocations")]
[RequirePermissionAny(AccessLevel.Read, "resources", "tools")]
public class ResourceAllocationsController : BaseODataController
{
    private readonly IResourceAllocationsRepository resourceAllocationsService;

    public ResourceAllocationsController(IResourceAllocationsRepository resourceAllocationsService)
    {
        this.resourceAllocationsService = resourceAllocationsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ResourceAllocationDto>), 200)]
    public ActionResult<IQueryable<ResourceAllocationDto>> Get()
    {
        // Get passes the IQueryable from the repository into Ok without enumerating it.
        return Ok(resourceAllocationsService.Get());
    }
}

[Route("api/renriza/ResourceCalendars")]
[Microsoft.AspNetCore.Http.Tags("ResourceCalendars")]
[RequirePermission("resources", AccessLevel.Read)]
public class ResourceCalendarsController : BaseODataController
{
    private readonly IResourceCalendarsRepository resourceCalendarsService;

    public ResourceCalendarsController(IResourceCalendarsRepository resourceCalendarsService)
    {
        this.resourceCalendarsService = resourceCalendarsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ResourceCalendarDto>), 200)]
    public ActionResult<IQueryable<ResourceCalendarDto>> Get()
    {
        return Ok(resourceCalendarsService.Get());
    }
}
