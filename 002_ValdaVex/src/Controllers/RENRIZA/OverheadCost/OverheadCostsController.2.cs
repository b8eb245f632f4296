/*
 * Exposes overhead cost records over HTTP under api/renriza/OverheadCosts as list, single-item,
 * create, update and delete actions, each a thin pass-through to an injected overhead cost
 * repository. Reads need the class-level Read grant on calculation-schemas, and the three write
 * actions add a ReadWrite requirement on the same name. Records are addressed by an integer route
 * key that the DTO carries as BuchNrId. Write actions take the user from GetCurrentUser and hand
 * it to the repository along with the DTO.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.OverheadCost;

/// <summary>
/// Controller for Overhead Cost master data management
/// </summary>
[Route("api/renriza/OverheadCosts")]
[Tags("Overhead Costs")]
[RequirePermission("calculation-schemas", AccessLevel.Read)]
public class OverheadCostsController : BaseODataController
{
    private readonly IOverheadCostsRepository overheadCostsService;

    public OverheadCostsController(
        IOverheadCostsRepository overheadCostsService)
    {
        this.overheadCostsService = overheadCostsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<BeasBusiness.Models.OverheadCost.OverheadCostDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<BeasBusiness.Models.OverheadCost.OverheadCostDto>> Get()
    {
        // The queryable is wrapped in Ok as the repository returns it, without being enumerated in
        // this action.
        return Ok(overheadCostsService.Get());
    }

    [HttpGet("{key}")]
    [ProducesResponseType(typeof(BeasBusiness.Models.OverheadCost.OverheadCostDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<BeasBusiness.Models.OverheadCost.OverheadCostDto>> Get([FromRoute] int key)
    {
        var overheadCost = await overheadCostsService.GetByKeyAsync(key);

        // A null from GetByKeyAsync is the only case this action turns into a not-found response.
        if (overheadCost == null)
            return RENRIZANotFound("Overhead Cost", ("BuchNrId", key));

        return Ok(overheadCost);
    }

    [HttpPost]
    [RequirePermission("calculation-schemas", AccessLevel.ReadWrite)]
    [ProducesResponseType(typeof(BeasBusiness.Models.OverheadCost.OverheadCostDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<BeasBusiness.Models.OverheadCost.OverheadCostDto>> Post([FromBody] BeasBusiness.Models.OverheadCost.OverheadCostDto dto)
    {
        var user = GetCurrentUser();
        var created = await overheadCostsService.CreateAsync(dto, user);
        // nameof(Get) names both Get overloads, and the key route value selects the keyed one, so
        // a record created with BuchNrId 42 gets a Location pointing at
        // api/renriza/OverheadCosts/42.
        return CreatedAtAction(nameof(Get), new { key = created.BuchNrId }, created);
    }

    [HttpPut("{key}")]
    [RequirePermission("calculation-schemas", AccessLevel.ReadWrite)]
    [ProducesResponseType(typeof(BeasBusiness.Models.OverheadCost.OverheadCostDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<BeasBusiness.Models.OverheadCost.OverheadCostDto>> Put([FromRoute] int key, [FromBody] BeasBusiness.Models.OverheadCost.OverheadCostDto dto)
    {
        var user = GetCurrentUser();
        // No null check follows; whatever UpdateAsync returns is sent with status 200.
        var updated = await overheadCostsService.UpdateAsync(key, dto, user);
        return Ok(updated);
    }

    [HttpDelete("{key}")]
    [RequirePermission("calculation-schemas", AccessLevel.ReadWrite)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromRoute] int key)
    {
        // The declared 404 only documents the response; this action itself always answers 204 once
        // DeleteAsync completes without throwing.
        await overheadCostsService.DeleteAsync(key);
        return NoContent();
    }
}
