/*
 * Manages per-person special shift entries under api/renriza/PersonnelSpecialShifts, where each
 * entry is identified by a composite key of a person id string and a date. Every action forwards
 * to an injected special shift repository, passing both key parts in the same order, person first
 * and date second. The personnel permission is required at Read for all actions and at ReadWrite
 * for the three that change data. The user from GetCurrentUser goes along with each create or
 * update.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Personnel;

/// <summary>
/// Controller for Personnel Special Shift management
/// </summary>
[Route("api/renriza/PersonnelSpecialShifts")]
[Tags("Personnel")]
[RequirePermission("personnel", AccessLevel.Read)]
public class PersonnelSpecialShiftsController : BaseODataController
{
    /// <summary>
    /// Set once in the constructor and used by every action; the controller holds no other state.
    /// </summary>
    private readonly IPersonnelSpecialShiftsRepository specialShiftsService;

    public PersonnelSpecialShiftsController(
        IPersonnelSpecialShiftsRepository specialShiftsService)
    {
        this.specialShiftsService = specialShiftsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<BeasBusiness.Models.Personnel.PersonnelSpecialShiftDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<BeasBusiness.Models.Personnel.PersonnelSpecialShiftDto>> Get()
    {
        // Returns the repository's whole queryable; no key filtering happens here.
        return Ok(specialShiftsService.Get());
    }

    /// <summary>
    /// Gets a personnel special shift by composite key
    /// </summary>
    [HttpGet("{keyPersId}/{keyDatumId}")]
    [ProducesResponseType(typeof(BeasBusiness.Models.Personnel.PersonnelSpecialShiftDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<BeasBusiness.Models.Personnel.PersonnelSpecialShiftDto>> Get([FromRoute] string keyPersId, [FromRoute] DateTime keyDatumId)
    {
        // Route segments bind by name, so the two placeholders in the template must keep matching
        // the parameter names keyPersId and keyDatumId.
        var shift = await specialShiftsService.GetByKeyAsync(keyPersId, keyDatumId);

        // A null result is the only not-found signal. RENRIZANotFound reports both key parts so the
        // caller can see which pair missed.
        if (shift == null)
            return RENRIZANotFound("Personnel Special Shift", ("PersId", keyPersId), ("DatumId", keyDatumId));

        return Ok(shift);
    }

    /// <summary>
    /// Creates a new personnel special shift assignment
    /// </summary>
    [HttpPost]
    [RequirePermission("personnel", AccessLevel.ReadWrite)]
    [ProducesResponseType(typeof(BeasBusiness.Models.Personnel.PersonnelSpecialShiftDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<BeasBusiness.Models.Personnel.PersonnelSpecialShiftDto>> Post([FromBody] BeasBusiness.Models.Personnel.PersonnelSpecialShiftDto dto)
    {
        var user = GetCurrentUser();
        var created = await specialShiftsService.CreateAsync(dto, user);
        // The anonymous object's property names must match the composite Get's parameter names for
        // the link to resolve; the values come from the created DTO's PersId and DatumId, so a
        // shift created for person P7 gets a Location of the form
        // api/renriza/PersonnelSpecialShifts/P7/ followed by its date.
        return CreatedAtAction(nameof(Get), new { keyPersId = created.PersId, keyDatumId = created.DatumId }, created);
    }

    /// <summary>
    /// Updates a personnel special shift assignment
    /// </summary>
    [HttpPut("{keyPersId}/{keyDatumId}")]
    [RequirePermission("personnel", AccessLevel.ReadWrite)]
    [ProducesResponseType(typeof(BeasBusiness.Models.Personnel.PersonnelSpecialShiftDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<BeasBusiness.Models.Personnel.PersonnelSpecialShiftDto>> Put([FromRoute] string keyPersId, [FromRoute] DateTime keyDatumId, [FromBody] BeasBusiness.Models.Personnel.PersonnelSpecialShiftDto dto)
    {
        var user = GetCurrentUser();
        // Both key parts come from the route while the body DTO is passed separately; this action
        // does not compare them, so any reconciliation is left to UpdateAsync.
        var updated = await specialShiftsService.UpdateAsync(keyPersId, keyDatumId, dto, user);
        return Ok(updated);
    }

    /// <summary>
    /// Deletes a personnel special shift assignment
    /// </summary>
    [HttpDelete("{keyPersId}/{keyDatumId}")]
    [RequirePermission("personnel", AccessLevel.ReadWrite)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Delete([FromRoute] string keyPersId, [FromRoute] DateTime keyDatumId)
    {
        // Once DeleteAsync finishes without throwing the response is 204; the declared 404 is not
        // produced by this method.
        await specialShiftsService.DeleteAsync(keyPersId, keyDatumId);
        return NoContent();
    }
}
