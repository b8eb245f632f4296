/*
 * Manages attendance report definitions keyed by report name, and each action forwards to one call
 * on the injected repository. Reads need the attendance-reports scope from the class attribute,
 * while create, update and delete also require Write. The keyed GET and the PUT share one
 * concurrency tag, so they are handled as a pair, and creation and deletion carry none. The user
 * for create and update is taken from the request context and passed to the repository.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.AttendanceReport;
using BeasBusiness.Models.Permission;
using Permission = BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.AttendanceReports;

/// <summary>
/// Manages attendance report definitions.
/// </summary>
[Tags("Attendance Reports")]
[RequirePermission(Permission.Scope.AttendanceReports)]
[Route("api/renriza/AttendanceReports")]
public class AttendanceReportsController : BaseODataController
{
    private readonly IAttendanceReportsRepository attendanceReportsService;

    public AttendanceReportsController(IAttendanceReportsRepository attendanceReportsService)
    {
        this.attendanceReportsService = attendanceReportsService;
    }

    /// <summary>
    /// Get all Attendance Reports as queryable.
    /// Requires 'attendance-reports' permission (Read).
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<AttendanceReportDto>), 200)]
    public ActionResult<IQueryable<AttendanceReportDto>> Get()
    {
        // The query is handed to Ok without being enumerated in this action.
        return Ok(attendanceReportsService.Get());
    }

    /// <summary>
    /// Get Attendance Report by key.
    /// Requires 'attendance-reports' permission (Read).
    /// </summary>
    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_PERS_ANWREPORT")]
    [ProducesResponseType(typeof(AttendanceReportDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<AttendanceReportDto?>> Get([FromRoute] string key)
    {
        var result = await attendanceReportsService.GetByKeyAsync(key);
        if (result == null)
        {
            // An unknown report name becomes the shared not-found response labelled
            // ATTENDANCE_REPORT, carrying the key as it was sent.
            return RENRIZANotFound("ATTENDANCE_REPORT", key);
        }
        return Ok(result);
    }

    /// <summary>
    /// Create an Attendance Report.
    /// Requires 'attendance-reports' permission (Write).
    /// </summary>
    [HttpPost]
    [RequirePermission(Permission.Scope.AttendanceReports, Permission.AccessLevel.Write)]
    [ProducesResponseType(typeof(AttendanceReportDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<AttendanceReportDto>> Post([FromBody] AttendanceReportDto dto)
    {
        var currentUser = GetCurrentUser();
        var created = await attendanceReportsService.CreateAsync(dto, currentUser);
        // The Location target is built from the ReportName the repository returned, and the key
        // route value selects the keyed Get overload rather than the list one.
        return CreatedAtAction(nameof(Get), new { key = created.ReportName }, created);
    }

    /// <summary>
    /// Update an Attendance Report.
    /// Requires 'attendance-reports' permission (Write).
    /// </summary>
    [HttpPut("{key}")]
    [RequirePermission(Permission.Scope.AttendanceReports, Permission.AccessLevel.Write)]
    [OptimisticConcurrency("BEAS_PERS_ANWREPORT")]
    [ProducesResponseType(typeof(AttendanceReportDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<AttendanceReportDto>> Put(
        [FromRoute] string key, 
        [FromBody] AttendanceReportDto dto)
    {
        var currentUser = GetCurrentUser();
        // The route key and the body are passed separately and are not compared here.
        var updated = await attendanceReportsService.UpdateAsync(key, dto, currentUser);
        return Ok(updated);
    }
    
    /// <summary>
    /// Delete an Attendance Report.
    /// Requires 'attendance-reports' permission (Write).
    /// </summary>
    [HttpDelete("{key}")]
    [RequirePermission(Permission.Scope.AttendanceReports, Permission.AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        await attendanceReportsService.DeleteAsync(key);
        // The 204 is only returned once DeleteAsync completes without throwing; any exception
        // propagates out of the action.
        return NoContent();
    }
}
