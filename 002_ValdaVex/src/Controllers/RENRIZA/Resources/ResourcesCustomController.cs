/*
 * Starts a cost-element update for one resource through IResourcesRepository and reports how many
 * operations were changed. The class attribute requires Write on "resources" for every action, so
 * there is no read-level entry point.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;

namespace ValdaVex.Controllers.RENRIZA.Resources
{
    [ApiController]
    [Route("api/renriza/Resources")]
    [Tags("Resources")]
    [RequirePermission("resources", BeasBusiness.Models.Permission.AccessLevel.Write)]
    public class ResourceCostElementsController : ControllerBase
    {
        private readonly IResourcesRepository resourcesService;

        public ResourceCostElementsController(IResourcesRepository resourcesService)
        {
            this.resourcesService = resourcesService;
        }

        [HttpPost("{keyResourceCode}/update-cost-elements")]
        [ProducesResponseType(typeof(UpdateCostElementsResult), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> UpdateCostElements(
            [FromRoute] string keyResourceCode,
            [FromBody] UpdateCostElementsRequest request)
        {
            string userId = User.FindFirst("UserCode")?.Value ?? "System";

            // Mode is passed to the repository exactly as received, with no check here. The
            // integer returned, for example 3, becomes UpdatedOperations in the response.
            int updated = await resourcesService.UpdateCostElementsAsync(keyResourceCode, request.Mode, userId);

            return new JsonResult(new UpdateCostElementsResult(updated), RenrizaJsonOptions.PascalCase);
        }
    }

    /// <summary>
    /// The request body; the Mode string is the only value the endpoint reads from it.
    /// </summary>
    public record UpdateCostElementsRequest(string Mode);

    /// <summary>
    /// The response body wrapping the repository's count, written in PascalCase as
    /// UpdatedOperations.
    /// </summary>
    public record UpdateCostElementsResult(int UpdatedOperations);
}
