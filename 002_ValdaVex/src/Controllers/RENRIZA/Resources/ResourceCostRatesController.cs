/*
 * Reads and saves the cost-rate rows of a single resource, addressed by its resource code in the
 * route. Both actions delegate to IResourceCostRatesRepository and write the result themselves as
 * a JsonResult with the PascalCase options, not the application's default JSON settings. Saving
 * sends the client's whole grid in one call, and the rows the repository returns are sent back.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource.ResourceCostRate;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Resources
{
    /// <summary>
    /// Cost-rate rows of one resource. Nested under
    /// /api/renriza/Resources/{key}/cost-rates. GET returns the rows;
    /// PUT saves the full grid snapshot.
    /// </summary>
    [ApiController]
    [Route("api/renriza/Resources")]
    [Tags("Resources")]
    [RequirePermission("resources", AccessLevel.Read)]
    public class ResourceCostRatesController : ControllerBase
    {
        private readonly IResourceCostRatesRepository resourceCostRatesService;

        public ResourceCostRatesController(IResourceCostRatesRepository resourceCostRatesService)
        {
            this.resourceCostRatesService = resourceCostRatesService;
        }

        /// <summary>Returns all cost-rate rows of one resource (always a list).</summary>
        [HttpGet("{keyResourceCode}/cost-rates")]
        [ProducesResponseType(typeof(List<ResourceCostRateDto>), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> GetCostRates([FromRoute] string keyResourceCode)
        {
            var costRates = await resourceCostRatesService.GetForResourceAsync(keyResourceCode);

            // Uses a JsonResult rather than Ok so that the PascalCase serializer options apply to
            // this response.
            return new JsonResult(costRates, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Saves the full cost-rate grid snapshot for one resource.
        /// </summary>
        [HttpPut("{keyResourceCode}/cost-rates")]
        [RequirePermission("resources", AccessLevel.Write)]
        [ProducesResponseType(typeof(List<ResourceCostRateDto>), 200)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> SaveCostRates(
            [FromRoute] string keyResourceCode,
            [FromBody] List<ResourceCostRateDto> rows)
        {
            // The caller's UserCode claim, or "System" when the claim is absent, goes to the
            // repository with the rows.
            string userId = User.FindFirst("UserCode")?.Value ?? "System";

            // The complete list goes in one call, so the client must send every row of the grid,
            // not only the rows that changed.
            var saved = await resourceCostRatesService.SaveForResourceAsync(keyResourceCode, rows, userId);

            // Echoes the repository's saved rows, not the request body, so any values the
            // repository sets show up in the response.
            return new JsonResult(saved, RenrizaJsonOptions.PascalCase);
        }
    }
}
