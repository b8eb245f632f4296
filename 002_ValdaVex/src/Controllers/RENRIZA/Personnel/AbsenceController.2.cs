/*
 * Serves absence records over HTTP by passing each request to the injected absence repository and
 * wrapping its result in a JSON response written with the PascalCase serializer options. Lookups
 * are by person id, by integer booking key, or as two calendar helpers that count workdays between
 * dates and find the date a given number of workdays after a start. The class carries the Full
 * "personnel" permission, and create, update and delete also carry the Edit level. Writes pass the
 * current user to the repository.
 */
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Personnel;

[Route("api/renriza/Absence")]
[Tags("Personnel")]
[RequirePermission("personnel", AccessLevel.Full)]
public class AbsenceController(IAbsenceRepository absence) : BaseODataController
{
    [HttpGet]
    [ProducesResponseType(typeof(List<AbsenceDto>), 200)]
    public async Task<ActionResult> Get([FromQuery] string persId)
    {
        // Surrounding whitespace is trimmed before the lookup, so " 42 " and "42" reach the
        // repository as the same person id.
        var result = await absence.GetByPersonAsync(persId.Trim());
        // JsonResult with explicit options serializes with the PascalCase settings rather than the
        // application's default JSON settings.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("Workdays")]
    [ProducesResponseType(typeof(WorkdayCountResult), 200)]
    public async Task<ActionResult> GetWorkdays([FromQuery] DateTime from, [FromQuery] DateTime to)
    {
        // The count itself is computed by the repository. Wrapping it in WorkdayCountResult makes
        // the response an object instead of a bare number.
        var count = await absence.CountWorkdaysAsync(from, to);
        return new JsonResult(new WorkdayCountResult(count), RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("EndDate")]
    [ProducesResponseType(typeof(WorkdayEndDateResult), 200)]
    public async Task<ActionResult> GetEndDate([FromQuery] DateTime from, [FromQuery] int workdays)
    {
        // The repository works out the end date. It is wrapped in WorkdayEndDateResult so the
        // response has the same object shape as the count route.
        var end = await absence.AddWorkdaysAsync(from, workdays);
        return new JsonResult(new WorkdayEndDateResult(end), RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// The :int constraint means a segment such as "abc" does not match this route at all.
    /// </summary>
    [HttpGet("{buchNrId:int}")]
    [ProducesResponseType(typeof(AbsenceDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Get([FromRoute] int buchNrId)
    {
        // A null from the repository becomes the shared not-found response, which names the entity
        // and the key that was asked for.
        if (await absence.GetByKeyAsync(buchNrId) is not { } dto)
            return RENRIZANotFound("Absence", ("BuchNrId", buchNrId));
        return new JsonResult(dto, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost]
    [RequirePermission("personnel", AccessLevel.Edit)]
    [ProducesResponseType(typeof(AbsenceDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> Post([FromBody] AbsenceDto dto)
    {
        var user = GetCurrentUser();
        var result = await absence.CreateAsync(dto, user);
        // The status is set on the JsonResult directly, so the 201 carries the body but no
        // Location header.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase) { StatusCode = 201 };
    }

    [HttpPut("{buchNrId:int}")]
    [RequirePermission("personnel", AccessLevel.Edit)]
    [ProducesResponseType(typeof(AbsenceDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Put([FromRoute] int buchNrId, [FromBody] AbsenceDto dto)
    {
        var user = GetCurrentUser();
        var result = await absence.UpdateAsync(buchNrId, dto, user);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("{buchNrId:int}")]
    [RequirePermission("personnel", AccessLevel.Edit)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] int buchNrId)
    {
        await absence.DeleteAsync(buchNrId);
        return NoContent();
    }
}
