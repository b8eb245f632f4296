/*
 * Exposes overhead cost positions over HTTP under api/renriza/OverheadCosts. Each request is
 * handed to the injected repository, and the controller only shapes the HTTP response. The class
 * requires read access to calculation-schemas, and each action that changes data also requires
 * write access. Create, update, copy and reorder pass the current user name to the repository.
 * Reads and updates by key run through the optimistic concurrency filter for BEAS_PK_TYPEN.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.OverheadCost;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.OverheadCost;

/// <summary>
/// CRUD endpoints for Overhead Cost positions (BEAS_PK_TYPEN)
/// </summary>
[Route("api/renriza/OverheadCosts")]
[Tags("Overhead Costs")]
[RequirePermission("calculation-schemas", AccessLevel.Read)]
public class OverheadCostsController : BaseODataController
{
    /// <summary>
    /// The controller's only state; every action delegates here, so nothing is held between
    /// requests.
    /// </summary>
    private readonly IOverheadCostsRepository overheadCostsService;

    public OverheadCostsController(IOverheadCostsRepository overheadCostsService)
    {
        this.overheadCostsService = overheadCostsService;
    }

    /// <summary>
    /// Gets all overhead cost positions
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<OverheadCostDto>), 200)]
    public ActionResult<IQueryable<OverheadCostDto>> Get()
    {
        // The query is returned without being materialised; this method does no filtering or
        // paging itself.
        return Ok(overheadCostsService.Get());
    }

    /// <summary>
    /// Gets a specific overhead cost position by buchNrId
    /// </summary>
    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_PK_TYPEN")]
    [ProducesResponseType(typeof(OverheadCostDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<OverheadCostDto>> Get([FromRoute] int key)
    {
        var item = await overheadCostsService.GetByKeyAsync(key);

        // A missing key becomes the shared RENRIZA not-found response, carrying OVERHEAD_COST and
        // the key instead of a bare 404.
        if (item == null)
        {
            return RENRIZANotFound("OVERHEAD_COST", key);
        }

        return Ok(item);
    }

    /// <summary>
    /// Creates a new overhead cost position (optionally after the position given by insertAfter)
    /// </summary>
    [HttpPost]
    [RequirePermission("calculation-schemas", AccessLevel.Write)]
    [ProducesResponseType(typeof(OverheadCostDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<OverheadCostDto>> Post([FromBody] OverheadCostDto dto, [FromQuery] int? insertAfter = null)
    {
        var username = GetCurrentUser();
        // insertAfter is optional; when it is absent the repository receives null and decides the
        // placement itself.
        var created = await overheadCostsService.CreateAsync(dto, username, insertAfter);
        // Location points at Get(key) and uses the BuchNrId the repository assigned, so a created
        // BuchNrId of 42 gives …/OverheadCosts/42.
        return CreatedAtAction(nameof(Get), new { key = created.BuchNrId }, created);
    }

    /// <summary>
    /// Updates an existing overhead cost position
    /// </summary>
    [HttpPut("{key}")]
    [RequirePermission("calculation-schemas", AccessLevel.Write)]
    [OptimisticConcurrency("BEAS_PK_TYPEN")]
    [ProducesResponseType(typeof(OverheadCostDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<OverheadCostDto>> Put([FromRoute] int key, [FromBody] OverheadCostDto dto)
    {
        var username = GetCurrentUser();
        var updated = await overheadCostsService.UpdateAsync(key, dto, username);
        // Whatever the repository returns is sent with 200, because this action has no null check
        // of its own.
        return Ok(updated);
    }

    /// <summary>
    /// Deletes an overhead cost position by buchNrId
    /// </summary>
    [HttpDelete("{key}")]
    [RequirePermission("calculation-schemas", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> Delete([FromRoute] int key)
    {
        await overheadCostsService.DeleteAsync(key);
        return NoContent();
    }

    /// <summary>
    /// Copies a position
    /// </summary>
    [HttpPost("{key}/Copy")]
    [RequirePermission("calculation-schemas", AccessLevel.Write)]
    [ProducesResponseType(typeof(OverheadCostDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<OverheadCostDto>> Copy(
        [FromRoute] int key,
        [FromBody] OverheadCostCopyDto dto)
    {
        var created = await overheadCostsService.CopyAsync(key, dto, GetCurrentUser());

        // Location is built by hand rather than with CreatedAtAction. The invariant culture keeps
        // the number's text the same under any server culture.
        Response.Headers.Location = "/api/renriza/OverheadCosts/"
            + created.BuchNrId.ToString(global::System.Globalization.CultureInfo.InvariantCulture);

        // Written with the PascalCase options, and status 201 is set directly on the JsonResult.
        return new JsonResult(created, RenrizaJsonOptions.PascalCase) { StatusCode = StatusCodes.Status201Created };
    }

    /// <summary>
    /// Reorders the positions
    /// </summary>
    [HttpPost("Reorder")]
    [RequirePermission("calculation-schemas", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> Reorder([FromBody] OverheadCostReorderDto dto)
    {
        await overheadCostsService.ReorderAsync(dto, GetCurrentUser());
        // Only 204 comes back, not the new order, so a client has to reload the list to see it.
        return NoContent();
    }

    /// <summary>
    /// Gets the form-data options
    /// </summary>
    [HttpGet("Options")]
    [ProducesResponseType(typeof(OverheadCostOptionsDto), 200)]
    public async Task<ActionResult<OverheadCostOptionsDto>> GetOptions()
    {
        var options = await overheadCostsService.GetOptionsAsync();
        // Uses the same PascalCase options as the copy result.
        return new JsonResult(options, RenrizaJsonOptions.PascalCase);
    }
}
