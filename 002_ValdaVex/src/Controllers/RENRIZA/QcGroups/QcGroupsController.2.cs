/*
 * Handles QC groups addressed by a string Code, forwarding every request to the injected
 * repository. Listing hands back the repository's query unenumerated, and a keyed lookup maps null
 * to 404. Writes pass the body, route code and current user through and answer 201, 200 or 204.
 * View on qc-groups covers the class, with Create also declared on each write action.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcGroup;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.QcGroups;

/// <summary>
/// RENRIZA API controller for QC Groups management.
/// </summary>
[Route("api/renriza/QcGroups")]
[Tags("QC Groups")]
[RequirePermission("qc-groups", AccessLevel.View)]
public class QcGroupsController : BaseODataController
{
    /// <summary>
    /// This is the controller's only state; each request delegates its work to this repository.
    /// </summary>
    private readonly IQcGroupsRepository qcGroupsService;

    public QcGroupsController(IQcGroupsRepository qcGroupsService)
    {
        this.qcGroupsService = qcGroupsService;
    }

    /// <summary>
    /// Get all QC Groups with OData support.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<QcGroupDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<QcGroupDto>> Get()
    {
        // The queryable set is returned as is and executes only when it is enumerated later.
        return Ok(qcGroupsService.Get());
    }

    /// <summary>
    /// Get a specific QC Group by code.
    /// </summary>
    [HttpGet("{key}")]
    [ProducesResponseType(typeof(QcGroupDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<QcGroupDto>> Get([FromRoute] string key)
    {
        var entity = await qcGroupsService.GetByKeyAsync(key);
        // A missing group produces a 404 whose detail reports Code with the requested key.
        if (entity == null)
            return RENRIZANotFound("QC Group", ("Code", key));

        return Ok(entity);
    }

    /// <summary>
    /// Create a new QC Group.
    /// </summary>
    [HttpPost]
    [RequirePermission("qc-groups", AccessLevel.Create)]
    [ProducesResponseType(typeof(QcGroupDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<QcGroupDto>> Post([FromBody] QcGroupDto dto)
    {
        var currentUser = GetCurrentUser();
        // The repository receives the creating user along with the submitted group.
        var created = await qcGroupsService.CreateAsync(dto, currentUser);

        // The created group's Code becomes the route key, so Code G1 yields a Location of
        // api/renriza/QcGroups/G1.
        return CreatedAtAction(nameof(Get), new { key = created.Code }, created);
    }

    /// <summary>
    /// Update an existing QC Group.
    /// </summary>
    [HttpPut("{key}")]
    [RequirePermission("qc-groups", AccessLevel.Create)]
    [ProducesResponseType(typeof(QcGroupDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<QcGroupDto>> Put([FromRoute] string key, [FromBody] QcGroupDto dto)
    {
        var currentUser = GetCurrentUser();
        // The route code selects the target and the body carries the values, and both reach the
        // repository unchanged.
        var updated = await qcGroupsService.UpdateAsync(key, dto, currentUser);

        return Ok(updated);
    }

    /// <summary>
    /// Delete a QC Group by code.
    /// </summary>
    [HttpDelete("{key}")]
    [RequirePermission("qc-groups", AccessLevel.Create)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // The controller performs no lookup of its own here and replies 204 once DeleteAsync
        // returns.
        await qcGroupsService.DeleteAsync(key);

        return NoContent();
    }
}
