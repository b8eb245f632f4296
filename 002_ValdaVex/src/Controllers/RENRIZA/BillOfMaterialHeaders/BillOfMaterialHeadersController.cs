/*
 * Provides read and write access to bill of material headers keyed by a string item code. Reading
 * needs read access on bill-of-materials, and create, update and delete add a write requirement at
 * the action level. The single Get and Put both carry OptimisticConcurrency for BEAS_STL_HEADER,
 * while Post and Delete do not.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.BillOfMaterialHeader;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.BillOfMaterialHeaders;

[Route("api/renriza/BillOfMaterialHeaders")]
[Microsoft.AspNetCore.Http.Tags("Bill of Material Headers")]
[RequirePermission("bill-of-materials", AccessLevel.Read)]
public class BillOfMaterialHeadersController(IBillOfMaterialHeadersRepository billOfMaterialHeadersService) : BaseODataController
{
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<BillOfMaterialHeaderDto>), 200)]
    public ActionResult<IQueryable<BillOfMaterialHeaderDto>> Get() => Ok(billOfMaterialHeadersService.Get());

    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_STL_HEADER")]
    [ProducesResponseType(typeof(BillOfMaterialHeaderDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<BillOfMaterialHeaderDto>> Get([FromRoute] string key)
    {
        var result = await billOfMaterialHeadersService.GetByKeyAsync(key);
        if (result == null) return RENRIZANotFound("BILL_OF_MATERIALS", key);
        return Ok(result);
    }

    [HttpPost]
    [RequirePermission("bill-of-materials", AccessLevel.Write)]
    [ProducesResponseType(typeof(BillOfMaterialHeaderDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<BillOfMaterialHeaderDto>> Post([FromBody] BillOfMaterialHeaderDto dto)
    {
        var result = await billOfMaterialHeadersService.CreateAsync(dto, GetCurrentUser());
        // CreatedAtAction builds the Location from the keyed Get and the created header's
        // ItemCode; an ItemCode of A100 links to api/renriza/BillOfMaterialHeaders/A100.
        return CreatedAtAction(nameof(Get), new { key = result.ItemCode }, result);
    }

    [HttpPut("{key}")]
    [RequirePermission("bill-of-materials", AccessLevel.Write)]
    [OptimisticConcurrency("BEAS_STL_HEADER")]
    [ProducesResponseType(typeof(BillOfMaterialHeaderDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<BillOfMaterialHeaderDto>> Put([FromRoute] string key, [FromBody] BillOfMaterialHeaderDto dto)
    {
        // Unlike Get, this action has no null check, so an unknown key is not turned into
        // RENRIZANotFound here; the result is returned as the repository gives it.
        var result = await billOfMaterialHeadersService.UpdateAsync(key, dto, GetCurrentUser());
        return Ok(result);
    }

    [HttpDelete("{key}")]
    [RequirePermission("bill-of-materials", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // The action answers 204 whenever the repository call completes, and nothing here checks
        // whether a row existed.
        await billOfMaterialHeadersService.DeleteAsync(key);
        return NoContent();
    }
}
