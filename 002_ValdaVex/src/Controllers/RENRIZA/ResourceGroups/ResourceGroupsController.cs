/*
 * Exposes resource groups over HTTP: list, read, create, update and delete, plus reorder, a
 * calendar view and an optimization sequence per group. Read endpoints need read-only permission
 * on "resource-groups", and every write adds a full-control requirement on the same key. Each
 * handler takes the user code from the "UserCode" claim (falling back to "System"), calls the
 * repository and turns the outcome into a status code. Existence checks, validation and conflict
 * detection are left to the repository. Get and Put both carry OptimisticConcurrency for the same
 * table, linking the read that precedes an edit with the update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Serialization;
using Microsoft.AspNetCore.Mvc;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;

namespace ValdaVex.Controllers.RENRIZA.ResourceGroups
{
    [Route("api/renriza/ResourceGroups")]
    [Tags("ResourceGroups")]
    [Infrastructure.Authorization.RequirePermission("resource-groups", BeasBusiness.Models.Permission.AccessLevel.ReadOnly)]
    public class ResourceGroupsController : BaseODataController
    {
        /// <summary>
        /// Injected repository; it is the only state the controller holds.
        /// </summary>
        private readonly IResourceGroupsRepository resourceGroupsService;

        public ResourceGroupsController(IResourceGroupsRepository resourceGroupsService)
        {
            this.resourceGroupsService = resourceGroupsService;
        }

        /// <summary>Gets the list of resource groups with their members. Optional search and resource filter.</summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ResourceGroupDto>), (int)HttpStatusCode.OK)]
        public ActionResult<IQueryable<ResourceGroupDto>> GetList(
            [FromQuery] string? search = null,
            [FromQuery(Name = "resource")] List<string>? resources = null)
        {
            // Both filters are optional. Repeated query keys bind into the list, so
            // "?resource=A&resource=B" gives ["A", "B"]. An omitted filter reaches the repository
            // as null.
            return Ok(resourceGroupsService.Get(search, resources));
        }

        /// <summary>Gets a resource group by its code.</summary>
        [HttpGet("{key}")]
        [OptimisticConcurrency("BEAS_APLATZGRUPPE")]
        [ProducesResponseType(typeof(ResourceGroupDto), (int)HttpStatusCode.OK)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        public async Task<ActionResult<ResourceGroupDto>> Get([FromRoute] string key)
        {
            // Unlike the update and delete paths, a missing group is detected here and answered
            // with a RESOURCE_GROUP not-found body.
            var result = await resourceGroupsService.GetByKeyAsync(key);
            if (result == null)
            {
                return RENRIZANotFound("RESOURCE_GROUP", key);
            }
            return Ok(result);
        }

        /// <summary>Creates a new resource group with optional members.</summary>
        [HttpPost]
        [Infrastructure.Authorization.RequirePermission("resource-groups", BeasBusiness.Models.Permission.AccessLevel.FullControl)]
        [ProducesResponseType(typeof(ResourceGroupDto), (int)HttpStatusCode.Created)]
        [ProducesResponseType(400)]
        [ProducesResponseType(409)]
        public async Task<ActionResult<ResourceGroupDto>> Post([FromBody] ResourceGroupDto dto)
        {
            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            var created = await resourceGroupsService.CreateAsync(dto, userCode);
            // The Location key comes from the code the repository returned.
            return CreatedAtAction(nameof(Get), new { key = created.Code }, created);
        }

        /// <summary>Updates an existing resource group and its members.</summary>
        [HttpPut("{key}")]
        [Infrastructure.Authorization.RequirePermission("resource-groups", BeasBusiness.Models.Permission.AccessLevel.FullControl)]
        [OptimisticConcurrency("BEAS_APLATZGRUPPE")]
        [ProducesResponseType(typeof(ResourceGroupDto), (int)HttpStatusCode.OK)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ResourceGroupDto>> Put([FromRoute] string key, [FromBody] ResourceGroupDto dto)
        {
            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            // No lookup happens before the update. The listed 400 and 404 responses come from
            // outside this method.
            var updated = await resourceGroupsService.UpdateAsync(key, dto, userCode);
            return Ok(updated);
        }

        /// <summary>Deletes a resource group and all its memberships.</summary>
        [HttpDelete("{key}")]
        [Infrastructure.Authorization.RequirePermission("resource-groups", BeasBusiness.Models.Permission.AccessLevel.FullControl)]
        [ProducesResponseType((int)HttpStatusCode.NoContent)]
        [ProducesResponseType((int)HttpStatusCode.NotFound)]
        [ProducesResponseType((int)HttpStatusCode.Conflict)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            // Called without a prior lookup. A missing or still-referenced group produces its
            // listed 404 or 409 outside this method, and otherwise the response is 204.
            await resourceGroupsService.DeleteAsync(key);
            return NoContent();
        }

        /// <summary>Reorders resource groups by supplying full ordered list of codes.</summary>
        [HttpPost("reorder")]
        [Infrastructure.Authorization.RequirePermission("resource-groups", BeasBusiness.Models.Permission.AccessLevel.FullControl)]
        [ProducesResponseType((int)HttpStatusCode.NoContent)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> Reorder([FromBody] ReorderResourceGroupsRequest request)
        {
            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            // The body is meant to be the complete ordered list of codes. Checking that every
            // group appears exactly once is up to the repository.
            await resourceGroupsService.ReorderAsync(request.OrderedCodes, userCode);
            return NoContent();
        }

        /// <summary>Returns calendar entries for all resources of a group (filtered by date range).</summary>
        [HttpGet("{code}/Calendar")]
        [ProducesResponseType(typeof(IEnumerable<ResourceCalendarDto>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<IEnumerable<ResourceCalendarDto>>> GetCalendar(
            [FromRoute] string code,
            [FromQuery] DateTime dateFrom,
            [FromQuery] DateTime dateTo)
        {
            // The dates are passed on as bound, with no check here that dateFrom precedes dateTo.
            var result = await resourceGroupsService.GetCalendarAsync(code, dateFrom, dateTo);
            // Returned with the PascalCase options, like the other calendar and optimization
            // reads.
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>Returns resource optimization members for a group.</summary>
        [HttpGet("{code}/optimization")]
        [ProducesResponseType(typeof(IEnumerable<ResourceOptimizationMemberDto>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<IEnumerable<ResourceOptimizationMemberDto>>> GetOptimization([FromRoute] string code)
        {
            // Reading the optimization members needs only the class-level read-only permission.
            var result = await resourceGroupsService.GetOptimizationAsync(code);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>Updates the optimization sequence for a group's resources.</summary>
        [HttpPut("{code}/optimization")]
        [Infrastructure.Authorization.RequirePermission("resource-groups", BeasBusiness.Models.Permission.AccessLevel.FullControl)]
        [ProducesResponseType((int)HttpStatusCode.NoContent)]
        [ProducesResponseType(400)]
        public async Task<ActionResult> UpdateOptimization([FromRoute] string code, [FromBody] UpdateOptimizationSequenceRequest request)
        {
            var userCode = User.FindFirst("UserCode")?.Value ?? "System";
            // Replaces the sequence for the group in the route; the members list comes straight
            // from the body.
            await resourceGroupsService.UpdateOptimizationAsync(code, request.Members, userCode);
            return NoContent();
        }
    }

    /// <summary>
    /// Body of the reorder endpoint.
    /// </summary>
    public class ReorderResourceGroupsRequest
    {
        /// <summary>
        /// If the property is omitted, the initializer's empty list remains, so ReorderAsync
        /// receives an empty list rather than null.
        /// </summary>
        public List<string> OrderedCodes { get; set; } = new List<string>();
    }

    /// <summary>
    /// Body of the optimization update endpoint.
    /// </summary>
    public class UpdateOptimizationSequenceRequest
    {
        /// <summary>
        /// Defaults to an empty list, so an omitted property never reaches UpdateOptimizationAsync
        /// as null.
        /// </summary>
        public List<OptimizationMemberInput> Members { get; set; } = new List<OptimizationMemberInput>();
    }
}
