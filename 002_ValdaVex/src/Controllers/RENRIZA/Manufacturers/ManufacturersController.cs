/*
 * Exposes manufacturer records under api/renriza/Manufacturers and hands every read and write to
 * the injected IManufacturersRepository. The class attribute requires Read on manufacturers for
 * the queries. Create, update and delete each demand Create level. The by-key read and the update
 * both carry OptimisticConcurrency with the OMRC name, so both are tagged with the same
 * concurrency source. No handler here reads the current user; the repository receives only the key
 * and the body.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.OData.Results;
using Microsoft.AspNetCore.OData.Routing.Controllers;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Manufacturer;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;

namespace ValdaVex.Controllers.RENRIZA.Manufacturers;

/// <summary>
/// API controller for SAP B1 Manufacturers (OMRC table).
/// </summary>
[Route("api/renriza/Manufacturers")]
[Tags("Manufacturers")]
[RequirePermission("manufacturers", AccessLevel.Read)]
public class ManufacturersController : BaseODataController
{
    /// <summary>
    /// Set once by the constructor and used by every action; the controller holds no other state.
    /// </summary>
    private readonly IManufacturersRepository manufacturersService;

    public ManufacturersController(
        IManufacturersRepository manufacturersService)
    {
        this.manufacturersService = manufacturersService;
    }

    /// <summary>
    /// Gets all manufacturers with optional OData support.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ManufacturerDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<ManufacturerDto>> Get()
    {
        // The queryable is passed to Ok without being enumerated, so no rows are read inside this
        // method; enumeration happens when the result is written.
        return Ok(manufacturersService.Get());
    }

    /// <summary>
    /// Gets a single manufacturer by key.
    /// </summary>
    [HttpGet("{key}")]
    [OptimisticConcurrency("OMRC")]
    [ProducesResponseType(typeof(ManufacturerDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ManufacturerDto>> Get([FromRoute] int key)
    {
        var entity = await manufacturersService.GetByKeyAsync(key);
        // A null from the repository is the only not-found signal here; it becomes a
        // RENRIZANotFound response tagged MANUFACTURER with the key as text, so key 7 gives "7".
        if (entity == null)
            return RENRIZANotFound("MANUFACTURER", key.ToString());
        return Ok(entity);
    }

    /// <summary>
    /// Creates a new manufacturer in Business One via Service Layer.
    /// </summary>
    [HttpPost]
    [RequirePermission("manufacturers", AccessLevel.Create)]
    [ProducesResponseType(typeof(ManufacturerDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status502BadGateway)]
    public async Task<ActionResult<ManufacturerDto>> Post([FromBody] ManufacturerDto dto)
    {
        var created = await manufacturersService.CreateAsync(dto);
        // The Location header is built from the Get action with created.Code as {key}, and the
        // body is the object CreateAsync returned.
        return CreatedAtAction(nameof(Get), new { key = created.Code }, created);
    }

    /// <summary>
    /// Updates an existing manufacturer in Business One via Service Layer PATCH.
    /// </summary>
    [HttpPut("{key}")]
    [RequirePermission("manufacturers", AccessLevel.Create)]
    [OptimisticConcurrency("OMRC")]
    [ProducesResponseType(typeof(ManufacturerDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    [ProducesResponseType(StatusCodes.Status502BadGateway)]
    public async Task<ActionResult<ManufacturerDto>> Put([FromRoute] int key, [FromBody] ManufacturerDto dto)
    {
        // This method itself only ever returns 200, so the declared 404, 409 and 502 responses
        // come from outside it, such as filters or errors thrown by UpdateAsync.
        var updated = await manufacturersService.UpdateAsync(key, dto);
        return Ok(updated);
    }

    /// <summary>
    /// Deletes a manufacturer from Business One via Service Layer DELETE.
    /// </summary>
    [HttpDelete("{key}")]
    [RequirePermission("manufacturers", AccessLevel.Create)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status502BadGateway)]
    public async Task<ActionResult> Delete([FromRoute] int key)
    {
        // Nothing is checked before the call, and 204 follows whenever DeleteAsync completes; a
        // failed delete reaches the caller only if DeleteAsync throws.
        await manufacturersService.DeleteAsync(key);
        return NoContent();
    }
}
