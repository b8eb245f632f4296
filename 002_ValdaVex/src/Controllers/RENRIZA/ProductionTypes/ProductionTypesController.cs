/*
 * Exposes production-type records under api/renriza/ProductionTypes, mirroring the production-time
 * endpoints but keyed by a string code. Every action forwards to the injected
 * IProductionTypesRepository, and writes pass the caller from GetCurrentUser. The by-key GET and
 * the PUT both carry OptimisticConcurrency with the same BEAS_FTTYP argument. A client that reads
 * a record and then updates it therefore goes through that filter on both requests, while POST and
 * DELETE do not.
 */
using System.Linq;
using ValdaVex.Controllers.RENRIZA;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using BeasBusiness.Models.ProductionType;
using BeasBusiness.Services.Repositories.Entities;

namespace ValdaVex.Controllers.RENRIZA.ProductionTypes;


[Route("api/renriza/ProductionTypes")]
[Microsoft.AspNetCore.Http.Tags("Production Types")]
[RequirePermission("production-types", BeasBusiness.Models.Permission.AccessLevel.ViewChanges)]
public class ProductionTypesController : BaseODataController
{
    private readonly IProductionTypesRepository productionTypesService;

    public ProductionTypesController(IProductionTypesRepository productionTypesService)
    {
        this.productionTypesService = productionTypesService;
    }

    /// <summary>
    /// Returns the repository query without running it; it is enumerated when the response is
    /// written.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ProductionTypeDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ProductionTypeDto>> Get()
    {
        return Ok(this.productionTypesService.Get());
    }

    /// <summary>
    /// The key binds as a string, so the segment reaches GetByKeyAsync without numeric parsing. A
    /// null result becomes RENRIZANotFound with PRODUCTION_TYPE and that key.
    /// </summary>
    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_FTTYP")]
    [ProducesResponseType(typeof(ProductionTypeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ProductionTypeDto>> Get([FromRoute] string key)
    {
        ProductionTypeDto? item = await this.productionTypesService.GetByKeyAsync(key);
        if (item == null)
        {
            return RENRIZANotFound("PRODUCTION_TYPE", key);
        }
        
        return Ok(item);
    }

    [HttpPost]
    [RequirePermission("production-types", BeasBusiness.Models.Permission.AccessLevel.ViewAndEditOwnChanges)]
    [ProducesResponseType(typeof(ProductionTypeDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<ProductionTypeDto>> Post([FromBody] ProductionTypeDto dto)
    {
        string currentUser = GetCurrentUser();
        var created = await this.productionTypesService.CreateAsync(dto, currentUser);
        // created.Code becomes the key route value for the by-key Get, so the Location header uses
        // the code from the repository's returned DTO rather than from the request body.
        return CreatedAtAction(nameof(Get), new { key = created.Code }, created);
    }

    /// <summary>
    /// The route key and the body are kept separate; both go to UpdateAsync together with the
    /// current user, and the result comes back as 200.
    /// </summary>
    [HttpPut("{key}")]
    [RequirePermission("production-types", BeasBusiness.Models.Permission.AccessLevel.ViewAndEditOwnChanges)]
    [OptimisticConcurrency("BEAS_FTTYP")]
    [ProducesResponseType(typeof(ProductionTypeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ProductionTypeDto>> Put([FromRoute] string key, [FromBody] ProductionTypeDto dto)
    {
        string currentUser = GetCurrentUser();
        var updated = await this.productionTypesService.UpdateAsync(key, dto, currentUser);
        return Ok(updated);
    }

    [HttpDelete("{key}")]
    [RequirePermission("production-types", BeasBusiness.Models.Permission.AccessLevel.ViewAndEditOwnChanges)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        await this.productionTypesService.DeleteAsync(key);
        return NoContent();
    }
}
