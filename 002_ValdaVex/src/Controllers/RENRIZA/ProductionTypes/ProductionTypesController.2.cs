/*
 * Manages production types through one repository, with each type addressed by its string Code
 * instead of a number. Listing returns the repository's queryable set unenumerated. A lookup by
 * code turns a null result into a 404. Create, update and delete forward the body, the route code
 * and the current user to the repository and report 201, 200 or 204. View on production-types
 * guards the whole class, and every write action also declares Create.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.ProductionType;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ProductionTypes;

/// <summary>
/// RENRIZA API controller for Production Types management.
/// </summary>
[Route("api/renriza/ProductionTypes")]
[Tags("Production Types")]
[RequirePermission("production-types", AccessLevel.View)]
public class ProductionTypesController : BaseODataController
{
    /// <summary>
    /// All reads and writes go through this injected repository; the controller adds only HTTP
    /// status handling.
    /// </summary>
    private readonly IProductionTypesRepository productionTypesService;

    public ProductionTypesController(IProductionTypesRepository productionTypesService)
    {
        this.productionTypesService = productionTypesService;
    }

    /// <summary>
    /// Get all Production Types with OData support.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ProductionTypeDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ProductionTypeDto>> Get()
    {
        // Nothing is materialized here; the returned query executes when it is enumerated
        // downstream.
        return Ok(productionTypesService.Get());
    }

    /// <summary>
    /// Get a specific Production Type by code.
    /// </summary>
    [HttpGet("{key}")]
    [ProducesResponseType(typeof(ProductionTypeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ProductionTypeDto>> Get([FromRoute] string key)
    {
        var entity = await productionTypesService.GetByKeyAsync(key);
        // The 404 detail labels the key as Code, so a request for code X reports Code X.
        if (entity == null)
            return RENRIZANotFound("Production Type", ("Code", key));

        return Ok(entity);
    }

    /// <summary>
    /// Create a new Production Type.
    /// </summary>
    [HttpPost]
    [RequirePermission("production-types", AccessLevel.Create)]
    [ProducesResponseType(typeof(ProductionTypeDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<ProductionTypeDto>> Post([FromBody] ProductionTypeDto dto)
    {
        var currentUser = GetCurrentUser();
        // The current user is read before the call so the repository gets both the new type and
        // who created it.
        var created = await productionTypesService.CreateAsync(dto, currentUser);

        // The new item's own Code fills the route value, so a type created with Code WELD gets a
        // Location of api/renriza/ProductionTypes/WELD.
        return CreatedAtAction(nameof(Get), new { key = created.Code }, created);
    }

    /// <summary>
    /// Update an existing Production Type.
    /// </summary>
    [HttpPut("{key}")]
    [RequirePermission("production-types", AccessLevel.Create)]
    [ProducesResponseType(typeof(ProductionTypeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ProductionTypeDto>> Put([FromRoute] string key, [FromBody] ProductionTypeDto dto)
    {
        var currentUser = GetCurrentUser();
        // The route code is passed next to the body, so the repository receives both the target
        // code and the new values.
        var updated = await productionTypesService.UpdateAsync(key, dto, currentUser);

        return Ok(updated);
    }

    /// <summary>
    /// Delete a Production Type by code.
    /// </summary>
    [HttpDelete("{key}")]
    [RequirePermission("production-types", AccessLevel.Create)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // The controller checks nothing itself before deleting; 204 follows whenever DeleteAsync
        // returns normally.
        await productionTypesService.DeleteAsync(key);

        return NoContent();
    }
}
