/*
 * Offers one endpoint that asks the resources repository to update the cost elements of a single
 * resource, using a mode string from the request body. It returns the number of operations the
 * repository reports as updated. Every action here requires write permission on resources.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Routing;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Resources;

[ApiController]
[Route("api/renriza/Resources")]
[Tags("Resources")]
[RequirePermission("resources", AccessLevel.Write)]
public class ResourceCostElementsController : ControllerBase
{
    private readonly IResourcesRepository resourcesService;

    public ResourceCostElementsController(IResourcesRepository resourcesService)
    {
        this.resourcesService = resourcesService;
    }

    [HttpPost("{keyResourceCode}/update-cost-elements")]
    [ProducesResponseType(typeof(UpdateCostElementsResult), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult> UpdateCostElements(
        [FromRoute] string keyResourceCode,
        [FromBody] UpdateCostElementsRequest request)
    {
        // "System" stands in when the caller has no UserCode claim.
        var userCode = User.FindFirst("UserCode")?.Value ?? "System";
        var updated = await resourcesService.UpdateCostElementsAsync(
            keyResourceCode, request.Mode, userCode);

        // PascalCase options keep the property name as UpdatedOperations in the JSON.
        return new JsonResult(new UpdateCostElementsResult(updated), RenrizaJsonOptions.PascalCase);
    }
}

/// <summary>
/// Mode is forwarded as is, and the controller does not interpret its value.
/// </summary>
public record UpdateCostElementsRequest(string Mode);
public record UpdateCostElementsResult(int UpdatedOperations);
