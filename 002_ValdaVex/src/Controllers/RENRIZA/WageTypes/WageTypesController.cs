/*
 * Offers list, read, create, update and delete for wage types, each forwarded to the injected wage
 * types repository. The class asks for the read level of the wage-types permission, and every
 * write adds the create level. The keyed read and the update both carry OptimisticConcurrency with
 * the same BEAS_WAGETYPE argument, so a change to one needs the same change in the other.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.WageTypes;

[Route("api/renriza/WageTypes")]
[Tags("Wage Types")]
[RequirePermission("wage-types", AccessLevel.Read)]
public class WageTypesController : BaseODataController
{
    private readonly IWageTypesRepository wageTypesService;

    public WageTypesController(IWageTypesRepository wageTypesService)
    {
        this.wageTypesService = wageTypesService;
    }

    /// GET api/renriza/WageTypes
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<BeasBusiness.Models.WageType.WageTypeDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<BeasBusiness.Models.WageType.WageTypeDto>> Get()
    {
        return Ok(wageTypesService.Get());
    }

    /// GET api/renriza/WageTypes/{key}
    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_WAGETYPE")]
    [ProducesResponseType(typeof(BeasBusiness.Models.WageType.WageTypeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<BeasBusiness.Models.WageType.WageTypeDto>> Get([FromRoute] string key)
    {
        // A null result becomes the WAGE_TYPE not-found response carrying the requested key.
        var item = await wageTypesService.GetByKeyAsync(key);
        if (item == null)
            return RENRIZANotFound("WAGE_TYPE", key);
        return Ok(item);
    }

    /// POST api/renriza/WageTypes
    [HttpPost]
    [RequirePermission("wage-types", AccessLevel.Create)]
    [ProducesResponseType(typeof(BeasBusiness.Models.WageType.WageTypeDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<BeasBusiness.Models.WageType.WageTypeDto>> Post([FromBody] BeasBusiness.Models.WageType.WageTypeDto dto)
    {
        var currentUser = GetCurrentUser();
        var created = await wageTypesService.CreateAsync(dto, currentUser);
        // Two actions are named Get; the route value key fills the {key} of the keyed overload,
        // and its value is the WageType code of the saved object, not of the posted dto.
        return CreatedAtAction(nameof(Get), new { key = created.WageType }, created);
    }

    /// PUT api/renriza/WageTypes/{key}
    [HttpPut("{key}")]
    [RequirePermission("wage-types", AccessLevel.Create)]
    [OptimisticConcurrency("BEAS_WAGETYPE")]
    [ProducesResponseType(typeof(BeasBusiness.Models.WageType.WageTypeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<BeasBusiness.Models.WageType.WageTypeDto>> Put([FromRoute] string key, [FromBody] BeasBusiness.Models.WageType.WageTypeDto dto)
    {
        var currentUser = GetCurrentUser();
        // No concurrency or existence check is coded in this body; the route key and the body go
        // to UpdateAsync together.
        var updated = await wageTypesService.UpdateAsync(key, dto, currentUser);
        return Ok(updated);
    }

    /// DELETE api/renriza/WageTypes/{key}
    [HttpDelete("{key}")]
    [RequirePermission("wage-types", AccessLevel.Create)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // The controller answers 204 as soon as DeleteAsync completes without throwing; it checks
        // nothing itself before or after the call.
        await wageTypesService.DeleteAsync(key);
        return NoContent();
    }
}
