/*
 * Serves resource layer plans as a single read-only OData GET, gated by Read permission on
 * resources. The injected repository's Get() result is passed straight into Ok.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource.LayerPlan;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ResourceLayerPlans;

[Route("api/renriza/ResourceLayerPlans")]
[Microsoft.AspNetCore.Http.Tags("Resource Layer Plans")]
[RequirePermission("resources", AccessLevel.Read)]
public class ResourceLayerPlansController : BaseODataController
{
    private readonly IResourceLayerPlansRepository resourceLayerPlansService;

    public ResourceLayerPlansController(IResourceLayerPlansRepository resourceLayerPlansService)
    {
        this.resourceLayerPlansService = resourceLayerPlansService;
    }

    [HttpGet]
    public ActionResult<IQueryable<ResourceLayerPlanDto>> Get()
    {
        // Unlike most Get actions in these controllers, this one has no ProducesResponseType
        // attribute. The documented response type therefore comes only from the ActionResult
        // signature.
        return Ok(resourceLayerPlansService.Get());
    }
}
