/*
 * Exposes resources over OData along with keyed CRUD, capacity recalculation for one resource or
 * many, and several lookup endpoints that deliver lists or setup values. Keyed reads and updates
 * carry an optimistic-concurrency filter tied to the BEAS_APLATZ name. All write actions need
 * Execute permission on resources. The lookup endpoints return a JsonResult built with the
 * PascalCase options instead of the default serializer, so their property names keep PascalCase.
 * Request bodies for recalculation use the two small classes at the end of the file.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Resource;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Resources;

[Route("api/renriza/Resources")]
[Microsoft.AspNetCore.Http.Tags("Resources")]
[RequirePermission("resources", AccessLevel.Read)]
public class ResourcesController : BaseODataController
{
    private readonly IResourcesRepository resourcesService;

    public ResourcesController(IResourcesRepository resourcesService)
    {
        this.resourcesService = resourcesService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ResourceDto>), 200)]
    public ActionResult<IQueryable<ResourceDto>> Get()
    {
        return Ok(resourcesService.Get());
    }

    /// <summary>
    /// Both this keyed GET and PUT carry OptimisticConcurrency("BEAS_APLATZ"), so the filter's
    /// behaviour applies to both the read and the update of one resource.
    /// </summary>
    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_APLATZ")]
    [ProducesResponseType(typeof(ResourceDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ResourceDto>> Get([FromRoute] string key)
    {
        var entity = await resourcesService.GetByKeyAsync(key);
        if (entity == null)
        {
            // A missing key yields the RENRIZA-style not-found payload tagged RESOURCE instead of a
            // bare 404.
            return RENRIZANotFound("RESOURCE", key);
        }
        return Ok(entity);
    }

    [HttpPost]
    [RequirePermission("resources", AccessLevel.Execute)]
    [ProducesResponseType(typeof(ResourceDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<ResourceDto>> Post([FromBody] ResourceDto dto)
    {
        // Post and Put get the user from the base class's GetCurrentUser. The recalculate actions
        // instead read the UserCode claim and fall back to "System".
        var userCode = GetCurrentUser();
        var created = await resourcesService.CreateAsync(dto, userCode);
        // CreatedAtAction names Get, and the key route value picks the overload that takes {key}.
        // Its value is the created entity's Code.
        return CreatedAtAction(nameof(Get), new { key = created.Code }, created);
    }

    [HttpPut("{key}")]
    [RequirePermission("resources", AccessLevel.Execute)]
    [OptimisticConcurrency("BEAS_APLATZ")]
    [ProducesResponseType(typeof(ResourceDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<ResourceDto>> Put([FromRoute] string key, [FromBody] ResourceDto dto)
    {
        var userCode = GetCurrentUser();
        var updated = await resourcesService.UpdateAsync(key, dto, userCode);
        return Ok(updated);
    }

    [HttpDelete("{key}")]
    [RequirePermission("resources", AccessLevel.Execute)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        await resourcesService.DeleteAsync(key);
        return NoContent();
    }

    /// <summary>
    /// This route sits under a specific key, while the bulk variant below uses the same segment
    /// without a key. The two therefore differ by the presence of {key}.
    /// </summary>
    [HttpPost("{key}/recalculate-capacity")]
    [RequirePermission("resources", AccessLevel.Execute)]
    [ProducesResponseType(200)]
    public async Task<ActionResult> RecalculateCapacity([FromRoute] string key, [FromBody] RecalculateCapacityRequest request)
    {
        var userCode = User.FindFirst("UserCode")?.Value ?? "System";
        // FromDate is not nullable in RecalculateCapacityRequest, so a body that omits it binds
        // DateTime's default value. That value is then cut to its day and passed on.
        await resourcesService.RecalcCapacityAsync(key, request.FromDate.Date, userCode);
        return Ok();
    }

    [HttpPost("recalculate-capacity")]
    [RequirePermission("resources", AccessLevel.Execute)]
    [ProducesResponseType(200)]
    public async Task<ActionResult> RecalculateCapacityBulk([FromBody] RecalculateCapacityBulkRequest request)
    {
        var userCode = User.FindFirst("UserCode")?.Value ?? "System";
        // If FromDate is missing, the server's local current day is used, taken from DateTime.Now
        // and not from UTC.
        var fromDate = request.FromDate?.Date ?? DateTime.Now.Date;
        // A null Codes list turns into an empty array, so the repository always receives a
        // non-null collection. What an empty set means is decided there.
        var codes = request.Codes ?? Array.Empty<string>();
        await resourcesService.RecalcCapacityBulkAsync(codes, fromDate, userCode);
        return Ok();
    }

    [HttpGet("{key}/dispatches")]
    [ProducesResponseType(typeof(List<ResourceDispatchDto>), 200)]
    public async Task<ActionResult<List<ResourceDispatchDto>>> GetDispatches([FromRoute] string key)
    {
        var result = await resourcesService.GetDispatchesAsync(key);
        // Returning JsonResult with the PascalCase options skips the default output formatting.
        // The declared ActionResult type only documents the shape.
        return new JsonResult(result, Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("{key}/usage")]
    [ProducesResponseType(typeof(List<ResourceUsageEntryDto>), 200)]
    public async Task<ActionResult<List<ResourceUsageEntryDto>>> GetUsage([FromRoute] string key)
    {
        var result = await resourcesService.GetUsageAsync(key);
        return new JsonResult(result, Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("{key}/changelog")]
    [ProducesResponseType(typeof(List<BeasBusiness.Models.ChangeLog.ChangeLogEntryDto>), 200)]
    public async Task<ActionResult<List<BeasBusiness.Models.ChangeLog.ChangeLogEntryDto>>> GetChangeLog([FromRoute] string key)
    {
        var result = await resourcesService.GetChangeLogAsync(key);
        return new JsonResult(result, Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("statuses")]
    [ProducesResponseType(typeof(List<ResourceStatusDto>), 200)]
    public async Task<ActionResult<List<ResourceStatusDto>>> GetStatuses()
    {
        var result = await resourcesService.GetStatusesAsync();
        return new JsonResult(result, Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("cost-setup")]
    [ProducesResponseType(typeof(ResourceCostSetupDto), 200)]
    public async Task<ActionResult<ResourceCostSetupDto>> GetCostSetup()
    {
        var result = await resourcesService.GetCostSetupAsync();
        return new JsonResult(result, Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("scheduling")]
    [ProducesResponseType(typeof(List<ResourceSchedulingDto>), 200)]
    public async Task<ActionResult<List<ResourceSchedulingDto>>> GetScheduling()
    {
        var result = await resourcesService.GetSchedulingAsync();
        return new JsonResult(result, Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("operational")]
    [ProducesResponseType(typeof(List<ResourceOperationalDto>), 200)]
    public async Task<ActionResult<List<ResourceOperationalDto>>> GetOperational()
    {
        var result = await resourcesService.GetOperationalAsync();
        return new JsonResult(result, Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Returns the resource scheduling horizon in business days.
    /// </summary>
    [HttpGet("scheduling-period")]
    [ProducesResponseType(typeof(int), 200)]
    public async Task<ActionResult<int>> GetSchedulingPeriod()
    {
        // The repository's integer is serialized as a bare JSON number.
        var result = await resourcesService.GetSchedulingPeriodDaysAsync();
        return new JsonResult(result, Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
    }
}

/// <summary>
/// Body for the single-resource recalculation, which holds only the start date. The time part is
/// removed in the action.
/// </summary>
public class RecalculateCapacityRequest
{
    public DateTime FromDate { get; set; }
}

/// <summary>
/// Body for the bulk recalculation, where both members may be null. The action supplies an empty
/// code list and the current day as defaults.
/// </summary>
public class RecalculateCapacityBulkRequest
{
    public IReadOnlyList<string>? Codes { get; set; }
    /// <summary>Ab Datum — Default: heute.</summary>
    public DateTime? FromDate { get; set; }
}
