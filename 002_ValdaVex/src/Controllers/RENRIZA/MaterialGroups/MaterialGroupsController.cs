/*
 * Serves material groups and their surcharges through two controllers that both use the
 * material-groups permission: Read for queries and Create for every write, including delete.
 * Material groups are addressed by one string key through IMaterialGroupsRepository. Surcharges
 * are addressed by the three route segments groupCode, schemaId and entryNumber through
 * IMaterialGroupSurchargesRepository. Creates and updates read the caller with GetCurrentUser and
 * pass it along with the payload, while deletes pass only the key. Only the group controller's
 * by-key read and update carry OptimisticConcurrency, both naming BEAS_MATGRP.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.OData.Results;
using Microsoft.AspNetCore.OData.Routing.Controllers;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Item.MaterialGroup;
using BeasBusiness.Services.Repositories.Entities;

namespace ValdaVex.Controllers.RENRIZA.MaterialGroups;

/// <summary>
/// API controller for SAP B1 Material Groups.
/// </summary>
[Route("api/renriza/MaterialGroups")]
[Tags("Material Groups")]
[RequirePermission("material-groups", BeasBusiness.Models.Permission.AccessLevel.Read)]
public class MaterialGroupsController : BaseODataController
{
    /// <summary>
    /// Set once by the constructor and used by every action; the controller keeps no other state.
    /// </summary>
    private readonly IMaterialGroupsRepository materialGroupsService;

    public MaterialGroupsController(
        IMaterialGroupsRepository materialGroupsService)
    {
        this.materialGroupsService = materialGroupsService;
    }
    /// <summary>
    /// Gets all material groups with optional OData support.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<MaterialGroupDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<MaterialGroupDto>> Get()
    {
        // Returns the repository's queryable unenumerated, so no rows are read in this method.
        return Ok(materialGroupsService.Get());
    }

    /// <summary>
    /// Gets a single material group by key.
    /// </summary>
    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_MATGRP")]
    [ProducesResponseType(typeof(MaterialGroupDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<MaterialGroupDto>> Get([FromRoute] string key)
    {
        var entity = await materialGroupsService.GetByKeyAsync(key);
        // The key is already a string, so it goes to RENRIZANotFound as is; a null result for
        // /MaterialGroups/ABC yields a MATERIAL_GROUP not-found response carrying ABC.
        if (entity == null)
            return RENRIZANotFound("MATERIAL_GROUP", key);
        return Ok(entity);
    }

    /// <summary>
    /// Creates a new material group in Business One via Service Layer.
    /// </summary>
    [HttpPost]
    [RequirePermission("material-groups", BeasBusiness.Models.Permission.AccessLevel.Create)]
    [ProducesResponseType(typeof(MaterialGroupDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<MaterialGroupDto>> Post([FromBody] MaterialGroupDto dto)
    {
        // The caller is resolved before the repository call, so CreateAsync receives both the new
        // group and the user creating it.
        var currentUser = GetCurrentUser();
        var created = await materialGroupsService.CreateAsync(dto, currentUser);
        // The Location header targets Get with created.Code as {key}, so the link only addresses
        // the new group if CreateAsync returns it with Code filled in.
        return CreatedAtAction(nameof(Get), new { key = created.Code }, created);
    }

    /// <summary>
    /// Updates an existing material group in Business One via Service Layer PATCH.
    /// </summary>
    [HttpPut("{key}")]
    [RequirePermission("material-groups", BeasBusiness.Models.Permission.AccessLevel.Create)]
    [OptimisticConcurrency("BEAS_MATGRP")]
    [ProducesResponseType(typeof(MaterialGroupDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<MaterialGroupDto>> Put([FromRoute] string key, [FromBody] MaterialGroupDto dto)
    {
        var currentUser = GetCurrentUser();
        // The route key, the body and the caller are passed separately. This method returns only
        // 200, so the declared 400 and 404 come from filters or from errors raised by UpdateAsync.
        var updated = await materialGroupsService.UpdateAsync(key, dto, currentUser);
        return Ok(updated);
    }

    /// <summary>
    /// Deletes a material group from Business One via Service Layer DELETE.
    /// </summary>
    [HttpDelete("{key}")]
    [RequirePermission("material-groups", BeasBusiness.Models.Permission.AccessLevel.Create)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // Unlike create and update, no current user is read and only the key reaches DeleteAsync.
        // 204 follows whenever the call completes without throwing, so the declared 404 and 409
        // come from outside this method.
        await materialGroupsService.DeleteAsync(key);
        return NoContent();
    }
}

/// <summary>
/// API controller for SAP B1 Material Group Surcharges.
/// </summary>
[Route("api/renriza/MaterialGroupSurcharges")]
[Tags("Material Group Surcharges")]
[RequirePermission("material-groups", BeasBusiness.Models.Permission.AccessLevel.Read)]
public class MaterialGroupSurchargesController : BaseODataController
{
    /// <summary>
    /// As in the group controller, the injected repository is the only state and is assigned in the
    /// constructor.
    /// </summary>
    private readonly IMaterialGroupSurchargesRepository surchargesService;

    public MaterialGroupSurchargesController(
        IMaterialGroupSurchargesRepository surchargesService)
    {
        this.surchargesService = surchargesService;
    }

    /// <summary>
    /// Lists all surcharges as an unenumerated queryable; this controller has no action that reads
    /// a single surcharge.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<MaterialGroupSurchargeDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<MaterialGroupSurchargeDto>> Get()
    {
        return Ok(surchargesService.Get());
    }

    [HttpPost]
    [RequirePermission("material-groups", BeasBusiness.Models.Permission.AccessLevel.Create)]
    [ProducesResponseType(typeof(MaterialGroupSurchargeDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<MaterialGroupSurchargeDto>> Post([FromBody] MaterialGroupSurchargeDto dto)
    {
        var currentUser = GetCurrentUser();
        var created = await surchargesService.CreateAsync(dto, currentUser);
        // No route values are given, so the Location header points at the parameterless Get list
        // route rather than at the new surcharge; the created object is the body.
        return CreatedAtAction(nameof(Get), created);
    }

    /// <summary>
    /// A surcharge is identified by group code, schema id and entry number together; for example,
    /// PUT MaterialGroupSurcharges/G1/S1/3 binds "G1", "S1" and 3.
    /// </summary>
    [HttpPut("{groupCode}/{schemaId}/{entryNumber}")]
    [RequirePermission("material-groups", BeasBusiness.Models.Permission.AccessLevel.Create)]
    [ProducesResponseType(typeof(MaterialGroupSurchargeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<MaterialGroupSurchargeDto>> Put(
        [FromRoute] string groupCode,
        [FromRoute] string schemaId,
        [FromRoute] int entryNumber,
        [FromBody] MaterialGroupSurchargeDto dto)
    {
        var currentUser = GetCurrentUser();
        // All three key parts, the body and the caller go to UpdateAsync; unlike the group update,
        // this action has no OptimisticConcurrency attribute.
        var updated = await surchargesService.UpdateAsync(groupCode, schemaId, entryNumber, dto, currentUser);
        return Ok(updated);
    }

    /// <summary>
    /// Deletion uses the same three-part address as update and reads no current user.
    /// </summary>
    [HttpDelete("{groupCode}/{schemaId}/{entryNumber}")]
    [RequirePermission("material-groups", BeasBusiness.Models.Permission.AccessLevel.Create)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete(
        [FromRoute] string groupCode,
        [FromRoute] string schemaId,
        [FromRoute] int entryNumber)
    {
        // Returns 204 as soon as DeleteAsync completes; the declared 404 can only come from an
        // error raised by that call or from a filter.
        await surchargesService.DeleteAsync(groupCode, schemaId, entryNumber);
        return NoContent();
    }
}
