/*
 * Exposes CRUD and reporting endpoints for resources keyed by code, plus capacity recalculation
 * for one resource or for a list of codes. Every action needs read permission on "resources", and
 * create, update, delete and both recalculations also need write. Create and update take the
 * acting user from GetCurrentUser, while the recalculation actions read the UserCode claim
 * directly and fall back to "System". The collection and single-resource reads go through Ok,
 * whereas the per-resource detail and lookup reads return a JsonResult with PascalCase options.
 * The two request classes at the end carry the recalculation bodies.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.ChangeLog;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Resources
{
    [Route("api/renriza/Resources")]
    [Tags("Resources")]
    [RequirePermission("resources", AccessLevel.Read)]
    public class ResourcesController : BaseODataController
    {
        private readonly IResourcesRepository resourcesService;

        public ResourcesController(IResourcesRepository resourcesService)
        { this.resourcesService = resourcesService; }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ResourceDto>), 200)]
        public ActionResult<IQueryable<ResourceDto>> Get() { return Ok(resourcesService.Get()); }

        /// <summary>
        /// Returns 404 through RENRIZANotFound, naming the entity and the Code value, when the
        /// repository returns null.
        /// </summary>
        [HttpGet("{key}")]
        [ProducesResponseType(typeof(ResourceDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ResourceDto>> Get([FromRoute] string key)
        {
            var result = await resourcesService.GetByKeyAsync(key);
            if (result == null) return RENRIZANotFound("Resource", ("Code", key));
            return Ok(result);
        }

        [HttpPost]
        [RequirePermission("resources", AccessLevel.Write)]
        [ProducesResponseType(typeof(ResourceDto), 201)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<ResourceDto>> Post([FromBody] ResourceDto dto)
        {
            string currentUser = GetCurrentUser();
            var result = await resourcesService.CreateAsync(dto, currentUser);
            // The Location uses result.Code, the code the repository returned, rather than
            // dto.Code.
            return CreatedAtAction(nameof(Get), new { key = result.Code }, result);
        }

        [HttpPut("{key}")]
        [RequirePermission("resources", AccessLevel.Write)]
        [ProducesResponseType(typeof(ResourceDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ResourceDto>> Put([FromRoute] string key, [FromBody] ResourceDto dto)
        {
            string currentUser = GetCurrentUser();
            // The key from the route and the body go to UpdateAsync, and the DTO it returns is
            // sent back with 200.
            var result = await resourcesService.UpdateAsync(key, dto, currentUser);
            return Ok(result);
        }

        [HttpDelete("{key}")]
        [RequirePermission("resources", AccessLevel.Write)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            await resourcesService.DeleteAsync(key);
            return NoContent();
        }

        /// <summary>
        /// Recalculates capacity for one resource from request.FromDate, with any time part dropped
        /// before the repository call.
        /// </summary>
        [HttpPost("{key}/recalculate-capacity")]
        [RequirePermission("resources", AccessLevel.Write)]
        [ProducesResponseType(200)]
        public async Task<ActionResult> RecalculateCapacity([FromRoute] string key, [FromBody] RecalculateCapacityRequest request)
        {
            string currentUser = User.FindFirst("UserCode")?.Value ?? "System";
            await resourcesService.RecalcCapacityAsync(key, request.FromDate.Date, currentUser);
            return Ok();
        }

        [HttpPost("recalculate-capacity")]
        [RequirePermission("resources", AccessLevel.Write)]
        [ProducesResponseType(200)]
        public async Task<ActionResult> RecalculateCapacityBulk([FromBody] RecalculateCapacityBulkRequest request)
        {
            string currentUser = User.FindFirst("UserCode")?.Value ?? "System";
            // A missing FromDate becomes today's date on the server's local clock, and a missing
            // Codes list becomes an empty collection, so the repository never receives null for
            // either.
            var fromDate = request.FromDate?.Date ?? DateTime.Now.Date;
            await resourcesService.RecalcCapacityBulkAsync(
                request.Codes ?? [],
                fromDate,
                currentUser);
            return Ok();
        }

        [HttpGet("{key}/dispatches")]
        [ProducesResponseType(typeof(List<ResourceDispatchDto>), 200)]
        public async Task<ActionResult<List<ResourceDispatchDto>>> GetDispatches([FromRoute] string key)
        {
            var result = await resourcesService.GetDispatchesAsync(key);
            // The result is serialised with the RENRIZA PascalCase options instead of the default
            // formatter, so property names keep their casing and OData query options do not apply.
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("{key}/usage")]
        [ProducesResponseType(typeof(List<ResourceUsageEntryDto>), 200)]
        public async Task<ActionResult<List<ResourceUsageEntryDto>>> GetUsage([FromRoute] string key)
        {
            var result = await resourcesService.GetUsageAsync(key);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("{key}/changelog")]
        [ProducesResponseType(typeof(List<ChangeLogEntryDto>), 200)]
        public async Task<ActionResult<List<ChangeLogEntryDto>>> GetChangeLog([FromRoute] string key)
        {
            var result = await resourcesService.GetChangeLogAsync(key);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// Literal segments such as statuses, cost-setup, scheduling, operational and
        /// scheduling-period take precedence over the {key} parameter in attribute routing, so
        /// these GETs are not caught by Get(key). As a result, a resource whose code equals one of
        /// these words cannot be fetched through that route.
        /// </summary>
        [HttpGet("statuses")]
        [ProducesResponseType(typeof(List<ResourceStatusDto>), 200)]
        public async Task<ActionResult<List<ResourceStatusDto>>> GetStatuses()
        {
            var result = await resourcesService.GetStatusesAsync();
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("cost-setup")]
        [ProducesResponseType(typeof(ResourceCostSetupDto), 200)]
        public async Task<ActionResult<ResourceCostSetupDto>> GetCostSetup()
        {
            var result = await resourcesService.GetCostSetupAsync();
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("scheduling")]
        [ProducesResponseType(typeof(List<ResourceSchedulingDto>), 200)]
        public async Task<ActionResult<List<ResourceSchedulingDto>>> GetScheduling()
        {
            var result = await resourcesService.GetSchedulingAsync();
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("operational")]
        [ProducesResponseType(typeof(List<ResourceOperationalDto>), 200)]
        public async Task<ActionResult<List<ResourceOperationalDto>>> GetOperational()
        {
            var result = await resourcesService.GetOperationalAsync();
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// The period is a bare integer number of days, so the response body is a single JSON
        /// number rather than an object.
        /// </summary>
        [HttpGet("scheduling-period")]
        [ProducesResponseType(typeof(int), 200)]
        public async Task<ActionResult<int>> GetSchedulingPeriod()
        {
            var result = await resourcesService.GetSchedulingPeriodDaysAsync();
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }
    }

    /// <summary>
    /// Body for the single-resource recalculation. FromDate is not nullable, so a body that omits
    /// it leaves the property at default(DateTime) rather than null.
    /// </summary>
    public class RecalculateCapacityRequest
    {
        public DateTime FromDate { get; set; }
    }

    /// <summary>
    /// Body for bulk recalculation. Both members are nullable, and RecalculateCapacityBulk
    /// substitutes an empty list and today's date when they are null.
    /// </summary>
    public class RecalculateCapacityBulkRequest
    {
        public IReadOnlyList<string>? Codes { get; set; }
        public DateTime? FromDate { get; set; }
    }
}
