/*
 * Maps raw material records to HTTP actions that each delegate to IRawMaterialsRepository: an
 * unmaterialized list query, a read by key, and create, update and delete. Reads need
 * "raw-materials" Read, and writes also need Write. The keyed Get and Put carry the "BEAS_WST"
 * OptimisticConcurrency attribute, while Delete does not, and Put and Delete also declare a 409
 * Conflict response.
 */
using System.Net;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Item.RawMaterial;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.RawMaterials;

[Route("api/renriza/RawMaterials")]
[Tags("Raw Materials")]
[RequirePermission("raw-materials", AccessLevel.Read)]
public class RawMaterialsController : BaseODataController
{
    private readonly IRawMaterialsRepository rawMaterialsService;

    public RawMaterialsController(IRawMaterialsRepository rawMaterialsService)
    {
        this.rawMaterialsService = rawMaterialsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<RawMaterialDto>), (int)HttpStatusCode.OK)]
    public ActionResult<IQueryable<RawMaterialDto>> Get()
    {
        // The IQueryable goes out as the repository built it, and no query shaping happens in this
        // action.
        return Ok(rawMaterialsService.Get());
    }

    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_WST")]
    [ProducesResponseType(typeof(RawMaterialDto), (int)HttpStatusCode.OK)]
    [ProducesResponseType((int)HttpStatusCode.NotFound)]
    public async Task<ActionResult<RawMaterialDto>> Get([FromRoute] string key)
    {
        var item = await rawMaterialsService.GetByKeyAsync(key);
        if (item == null)
        {
            // When GetByKeyAsync yields null, the error carries the "RAW_MATERIAL" code together
            // with the requested key.
            return RENRIZANotFound("RAW_MATERIAL", key);
        }

        return Ok(item);
    }

    [HttpPost]
    [RequirePermission("raw-materials", AccessLevel.Write)]
    [ProducesResponseType(typeof(RawMaterialDto), (int)HttpStatusCode.Created)]
    [ProducesResponseType((int)HttpStatusCode.BadRequest)]
    public async Task<ActionResult<RawMaterialDto>> Post([FromBody] RawMaterialDto dto)
    {
        var currentUser = GetCurrentUser();
        var createdItem = await rawMaterialsService.CreateAsync(dto, currentUser);
        // The Location link uses the Code of the item returned by CreateAsync, and the key route
        // value ties it to the keyed Get overload.
        return CreatedAtAction(nameof(Get), new { key = createdItem.Code }, createdItem);
    }

    [HttpPut("{key}")]
    [RequirePermission("raw-materials", AccessLevel.Write)]
    [OptimisticConcurrency("BEAS_WST")]
    [ProducesResponseType(typeof(RawMaterialDto), (int)HttpStatusCode.OK)]
    [ProducesResponseType((int)HttpStatusCode.BadRequest)]
    [ProducesResponseType((int)HttpStatusCode.NotFound)]
    [ProducesResponseType((int)HttpStatusCode.Conflict)]
    public async Task<ActionResult<RawMaterialDto>> Put([FromRoute] string key, [FromBody] RawMaterialDto dto)
    {
        var currentUser = GetCurrentUser();
        // The route key and the body are both handed to UpdateAsync along with the current user,
        // and no comparison between them is made here.
        var updatedItem = await rawMaterialsService.UpdateAsync(key, dto, currentUser);
        return Ok(updatedItem);
    }

    [HttpDelete("{key}")]
    [RequirePermission("raw-materials", AccessLevel.Write)]
    [ProducesResponseType((int)HttpStatusCode.NoContent)]
    [ProducesResponseType((int)HttpStatusCode.NotFound)]
    [ProducesResponseType((int)HttpStatusCode.Conflict)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // This awaits the deletion and answers 204 with no body, and no outcome value is
        // inspected.
        await rawMaterialsService.DeleteAsync(key);
        return NoContent();
    }
}
