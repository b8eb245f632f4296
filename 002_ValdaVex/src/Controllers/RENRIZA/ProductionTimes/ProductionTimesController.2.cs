/*
 * Serves production time records over HTTP by passing each request to the injected repository and
 * wrapping the result in a status code. Reads return either the repository's queryable set or one
 * record found by its integer BuchNrId. Create, update and delete pass the request body and the
 * caller from GetCurrentUser to the repository. The class attribute declares View on
 * production-times for every action, and each write action also declares Create.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ProductionTimes;

/// <summary>
/// RENRIZA API controller for Production Times management.
/// </summary>
[Route("api/renriza/ProductionTimes")]
[Tags("Production Times")]
[RequirePermission("production-times", AccessLevel.View)]
public class ProductionTimesController : BaseODataController
{
    /// <summary>
    /// This is the only dependency, and every action delegates to it, so the controller keeps no
    /// per-request state of its own.
    /// </summary>
    private readonly IProductionTimesRepository productionTimesService;

    public ProductionTimesController(IProductionTimesRepository productionTimesService)
    {
        this.productionTimesService = productionTimesService;
    }

    /// <summary>
    /// Get all Production Times with OData support.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ProductionTimeDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ProductionTimeDto>> Get()
    {
        // The IQueryable is handed back without being enumerated, so no query runs here; it runs
        // only when something later enumerates it.
        return Ok(productionTimesService.Get());
    }

    /// <summary>
    /// Get a specific Production Time by Buch-Nr Id.
    /// </summary>
    [HttpGet("{key}")]
    [ProducesResponseType(typeof(ProductionTimeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ProductionTimeDto>> Get([FromRoute] int key)
    {
        var entity = await productionTimesService.GetByKeyAsync(key);
        // Only a null result becomes a 404 here, and the detail names the key field, so key 7
        // reports BuchNrId 7.
        if (entity == null)
            return RENRIZANotFound("Production Time", ("BuchNrId", key));

        return Ok(entity);
    }

    /// <summary>
    /// Create a new Production Time.
    /// </summary>
    [HttpPost]
    [RequirePermission("production-times", AccessLevel.Create)]
    [ProducesResponseType(typeof(ProductionTimeDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<ProductionTimeDto>> Post([FromBody] ProductionTimeDto dto)
    {
        var currentUser = GetCurrentUser();
        // The caller is resolved first so the repository receives who made the change along with
        // the new record.
        var created = await productionTimesService.CreateAsync(dto, currentUser);

        // The Location header routes back to Get by key, so a created record with BuchNrId 42
        // yields api/renriza/ProductionTimes/42.
        return CreatedAtAction(nameof(Get), new { key = created.BuchNrId }, created);
    }

    /// <summary>
    /// Update an existing Production Time.
    /// </summary>
    [HttpPut("{key}")]
    [RequirePermission("production-times", AccessLevel.Create)]
    [ProducesResponseType(typeof(ProductionTimeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ProductionTimeDto>> Put([FromRoute] int key, [FromBody] ProductionTimeDto dto)
    {
        var currentUser = GetCurrentUser();
        var updated = await productionTimesService.UpdateAsync(key, dto, currentUser);

        return Ok(updated);
    }

    /// <summary>
    /// Delete a Production Time by Buch-Nr Id.
    /// </summary>
    [HttpDelete("{key}")]
    [RequirePermission("production-times", AccessLevel.Create)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromRoute] int key)
    {
        // No lookup comes before this call; 204 is sent once DeleteAsync completes without
        // throwing.
        await productionTimesService.DeleteAsync(key);

        return NoContent();
    }
}
