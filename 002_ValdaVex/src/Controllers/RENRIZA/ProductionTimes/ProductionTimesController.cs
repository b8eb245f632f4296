/*
 * Exposes production-time records over HTTP under api/renriza/ProductionTimes, keyed by an int,
 * and passes each request straight to the injected IProductionTimesRepository. Reads carry only
 * the class-level ViewChanges level on production-times. Create, update and delete also declare
 * ViewAndEditOwnChanges and pass the caller's user name from GetCurrentUser to the repository. The
 * controller keeps no state beyond the repository reference, so its actions can be called in any
 * order.
 */
using System.Linq;
using ValdaVex.Controllers.RENRIZA;
using ValdaVex.Infrastructure.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Services.Repositories.Entities;

namespace ValdaVex.Controllers.RENRIZA.ProductionTimes;


[Route("api/renriza/ProductionTimes")]
[Microsoft.AspNetCore.Http.Tags("Production Times")]
[RequirePermission("production-times", BeasBusiness.Models.Permission.AccessLevel.ViewChanges)]
public class ProductionTimesController : BaseODataController
{
    /// <summary>
    /// Single dependency shared by every action; each action makes exactly one call on it.
    /// </summary>
    private readonly IProductionTimesRepository productionTimesService;

    public ProductionTimesController(IProductionTimesRepository productionTimesService)
    {
        this.productionTimesService = productionTimesService;
    }

    /// <summary>
    /// Hands back the repository's IQueryable without running it, wrapped in Ok, so the query
    /// executes when the response is serialized rather than here.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ProductionTimeDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ProductionTimeDto>> Get()
    {
        return Ok(this.productionTimesService.Get());
    }

    [HttpGet("{key}")]
    [ProducesResponseType(typeof(ProductionTimeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ProductionTimeDto>> Get([FromRoute] int key)
    {
        // A null result becomes RENRIZANotFound with the PRODUCTION_TIME entity name and the
        // requested key, instead of a bare 404.
        ProductionTimeDto? item = await this.productionTimesService.GetByKeyAsync(key);
        if (item == null)
        {
            return RENRIZANotFound("PRODUCTION_TIME", key);
        }
        
        return Ok(item);
    }

    [HttpPost]
    [RequirePermission("production-times", BeasBusiness.Models.Permission.AccessLevel.ViewAndEditOwnChanges)]
    [ProducesResponseType(typeof(ProductionTimeDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<ProductionTimeDto>> Post([FromBody] ProductionTimeDto dto)
    {
        string currentUser = GetCurrentUser();
        var created = await this.productionTimesService.CreateAsync(dto, currentUser);
        // nameof(Get) matches both Get overloads, and the key route value taken from
        // created.BuchNrId selects the {key} route, so the Location header points at the by-key
        // Get: a BuchNrId of 42 gives .../ProductionTimes/42.
        return CreatedAtAction(nameof(Get), new { key = created.BuchNrId }, created);
    }

    [HttpPut("{key}")]
    [RequirePermission("production-times", BeasBusiness.Models.Permission.AccessLevel.ViewAndEditOwnChanges)]
    [ProducesResponseType(typeof(ProductionTimeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ProductionTimeDto>> Put([FromRoute] int key, [FromBody] ProductionTimeDto dto)
    {
        string currentUser = GetCurrentUser();
        var updated = await this.productionTimesService.UpdateAsync(key, dto, currentUser);
        return Ok(updated);
    }

    [HttpDelete("{key}")]
    [RequirePermission("production-times", BeasBusiness.Models.Permission.AccessLevel.ViewAndEditOwnChanges)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromRoute] int key)
    {
        await this.productionTimesService.DeleteAsync(key);
        return NoContent();
    }
}
