/*
 * Serves attendance records through the injected attendance repository, returning its results as
 * JSON with the PascalCase options. It follows the same shape as the absence controller, with two
 * differences. The booking key is a double, and there is an extra POST that asks the repository to
 * recalculate one person's records over a date range. The class carries the Full "personnel"
 * permission, and every write also carries the Edit level.
 */
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Personnel;

[Route("api/renriza/Attendance")]
[Tags("Personnel")]
[RequirePermission("personnel", AccessLevel.Full)]
public class AttendanceController(IAttendanceRepository attendance) : BaseODataController
{
    [HttpGet]
    [ProducesResponseType(typeof(List<AttendanceDto>), 200)]
    public async Task<ActionResult> Get([FromQuery] string persId)
    {
        // The person id is trimmed here before the lookup, so stray spaces do not change which
        // records are found.
        var result = await attendance.GetByPersonAsync(persId.Trim());
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// This route has no type constraint, unlike the absence key. The segment is bound to a double,
    /// so a value such as "12.5" is accepted as a key.
    /// </summary>
    [HttpGet("{buchNrId}")]
    [ProducesResponseType(typeof(AttendanceDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Get([FromRoute] double buchNrId)
    {
        // A missing record gives the shared not-found response, and the double key is reported
        // back as BuchNrId.
        if (await attendance.GetByKeyAsync(buchNrId) is not { } dto)
            return RENRIZANotFound("Attendance", ("BuchNrId", buchNrId));
        return new JsonResult(dto, RenrizaJsonOptions.PascalCase);
    }

    [HttpPost]
    [RequirePermission("personnel", AccessLevel.Edit)]
    [ProducesResponseType(typeof(AttendanceDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> Post([FromBody] AttendanceDto dto)
    {
        var user = GetCurrentUser();
        var result = await attendance.CreateAsync(dto, user);
        // 201 is set on the JsonResult itself, with no Location header.
        return new JsonResult(result, RenrizaJsonOptions.PascalCase) { StatusCode = 201 };
    }

    [HttpPut("{buchNrId}")]
    [RequirePermission("personnel", AccessLevel.Edit)]
    [ProducesResponseType(typeof(AttendanceDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Put([FromRoute] double buchNrId, [FromBody] AttendanceDto dto)
    {
        var user = GetCurrentUser();
        var result = await attendance.UpdateAsync(buchNrId, dto, user);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("{buchNrId}")]
    [RequirePermission("personnel", AccessLevel.Edit)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromRoute] double buchNrId)
    {
        await attendance.DeleteAsync(buchNrId);
        return NoContent();
    }

    /// <summary>
    /// The literal "recalculate" segment keeps this POST apart from the plain create route on the
    /// same controller.
    /// </summary>
    [HttpPost("recalculate")]
    [RequirePermission("personnel", AccessLevel.Edit)]
    [ProducesResponseType(typeof(int), 200)]
    public async Task<ActionResult> Recalculate([FromQuery] string persId, [FromQuery] DateTime from, [FromQuery] DateTime to)
    {
        // Unlike Get, persId goes to the repository untrimmed, along with the from and to dates as
        // bound from the query. The declared response type is an int.
        var result = await attendance.RecalculateAsync(persId, from, to);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
