/*
 * Exposes QC blockage reasons, keyed by a string Code, as list, lookup, create, update and delete
 * endpoints over one injected repository. Each action reads or writes through the repository and
 * maps the outcome to 200, 201, 204 or 404. Write actions hand the repository the caller from
 * GetCurrentUser. The class declares View on qc-blockage-reasons for all actions, and the three
 * write actions each add Create.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcBlockageReason;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.QcBlockageReasons;

/// <summary>
/// RENRIZA API controller for QC Blockage Reasons management.
/// </summary>
[Route("api/renriza/QcBlockageReasons")]
[Tags("QC Blockage Reasons")]
[RequirePermission("qc-blockage-reasons", AccessLevel.View)]
public class QcBlockageReasonsController : BaseODataController
{
    /// <summary>
    /// Holds the repository every action calls; the controller keeps no other fields.
    /// </summary>
    private readonly IQcBlockageReasonsRepository qcBlockageReasonsService;

    public QcBlockageReasonsController(IQcBlockageReasonsRepository qcBlockageReasonsService)
    {
        this.qcBlockageReasonsService = qcBlockageReasonsService;
    }

    /// <summary>
    /// Get all QC Blockage Reasons with OData support.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<QcBlockageReasonDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<QcBlockageReasonDto>> Get()
    {
        // Wrapping the IQueryable in Ok leaves it unexecuted, so the query runs only when the
        // response enumerates it.
        return Ok(qcBlockageReasonsService.Get());
    }

    /// <summary>
    /// Get a specific QC Blockage Reason by code.
    /// </summary>
    [HttpGet("{key}")]
    [ProducesResponseType(typeof(QcBlockageReasonDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<QcBlockageReasonDto>> Get([FromRoute] string key)
    {
        var entity = await qcBlockageReasonsService.GetByKeyAsync(key);
        // Null is the only result mapped to 404 here; the detail names the field Code with the
        // requested value.
        if (entity == null)
            return RENRIZANotFound("QC Blockage Reason", ("Code", key));

        return Ok(entity);
    }

    /// <summary>
    /// Create a new QC Blockage Reason.
    /// </summary>
    [HttpPost]
    [RequirePermission("qc-blockage-reasons", AccessLevel.Create)]
    [ProducesResponseType(typeof(QcBlockageReasonDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<QcBlockageReasonDto>> Post([FromBody] QcBlockageReasonDto dto)
    {
        var currentUser = GetCurrentUser();
        // The caller is looked up first and passed in with the body so the repository can record
        // who created the reason.
        var created = await qcBlockageReasonsService.CreateAsync(dto, currentUser);

        // Location is built from the created item's Code through the keyed Get route, so Code B1
        // gives api/renriza/QcBlockageReasons/B1.
        return CreatedAtAction(nameof(Get), new { key = created.Code }, created);
    }

    /// <summary>
    /// Update an existing QC Blockage Reason.
    /// </summary>
    [HttpPut("{key}")]
    [RequirePermission("qc-blockage-reasons", AccessLevel.Create)]
    [ProducesResponseType(typeof(QcBlockageReasonDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<QcBlockageReasonDto>> Put([FromRoute] string key, [FromBody] QcBlockageReasonDto dto)
    {
        var currentUser = GetCurrentUser();
        // Both the route code and the body go to the repository, along with the current user.
        var updated = await qcBlockageReasonsService.UpdateAsync(key, dto, currentUser);

        return Ok(updated);
    }

    /// <summary>
    /// Delete a QC Blockage Reason by code.
    /// </summary>
    [HttpDelete("{key}")]
    [RequirePermission("qc-blockage-reasons", AccessLevel.Create)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // No existence check happens before this call; the 204 depends only on DeleteAsync
        // finishing without an exception.
        await qcBlockageReasonsService.DeleteAsync(key);

        return NoContent();
    }
}
