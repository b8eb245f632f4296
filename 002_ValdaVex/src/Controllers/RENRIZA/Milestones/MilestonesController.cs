/*
 * Serves milestone records over HTTP through a list, a lookup by key, and create, update and
 * delete actions, each handing its work straight to the injected repository. The class-level
 * attribute requires Read on "milestones", and the three mutating actions add Write on top of it.
 * Post and Put resolve the current user and pass it to the repository along with the body. The key
 * lookup and Put carry the BEAS_MILESTONE concurrency attribute; Post and Delete do not.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Milestone;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Milestones;

/// <summary>
/// CRUD OData dos marcos (BEAS_MILESTONE). A chave do marco é o próprio <c>Code</c> (string).
/// </summary>
[Route("api/renriza/Milestones")]
[Tags("Milestones")]
[RequirePermission("milestones", AccessLevel.Read)]
public class MilestonesController : BaseODataController
{
    private readonly IMilestonesRepository milestonesService;

    public MilestonesController(IMilestonesRepository milestonesService)
    {
        this.milestonesService = milestonesService;
    }

    /// <summary>
    /// The repository's query is returned as is, and nothing is filtered or enumerated in this
    /// method.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<MilestoneDto>), 200)]
    public ActionResult<IQueryable<MilestoneDto>> Get() =>
        this.Ok(this.milestonesService.Get());

    [OptimisticConcurrency("BEAS_MILESTONE")]
    [HttpGet("{key}")]
    [ProducesResponseType(typeof(MilestoneDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<MilestoneDto>> Get([FromRoute] string key)
    {
        var item = await this.milestonesService.GetByKeyAsync(key);

        // A missing key gives the RENRIZA-shaped 404 naming the entity and key, not an empty 200.
        if (item == null) return this.RENRIZANotFound("MILESTONE", key);

        return this.Ok(item);
    }

    [RequirePermission("milestones", AccessLevel.Write)]
    [HttpPost]
    [ProducesResponseType(typeof(MilestoneDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<MilestoneDto>> Post([FromBody] MilestoneDto dto)
    {
        var currentUser = this.GetCurrentUser();

        var created = await this.milestonesService.CreateAsync(dto, currentUser);

        // The Location target is built from created.Code, the key the repository returned, not the
        // one in the request body, so it points at whatever key was actually stored.
        return this.CreatedAtAction(nameof(this.Get), new { key = created.Code }, created);
    }

    [RequirePermission("milestones", AccessLevel.Write)]
    [OptimisticConcurrency("BEAS_MILESTONE")]
    [HttpPut("{key}")]
    [ProducesResponseType(typeof(MilestoneDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<MilestoneDto>> Put(
        [FromRoute] string key,
        [FromBody] MilestoneDto dto)
    {
        var currentUser = this.GetCurrentUser();

        // Unlike Get, the result isn't checked for null here, and whatever UpdateAsync returns is
        // sent with 200.
        var updated = await this.milestonesService.UpdateAsync(key, dto, currentUser);

        return this.Ok(updated);
    }

    [RequirePermission("milestones", AccessLevel.Write)]
    [HttpDelete("{key}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // No existence check happens in this method; 204 is returned once DeleteAsync completes
        // without throwing.
        await this.milestonesService.DeleteAsync(key);

        return this.NoContent();
    }
}
