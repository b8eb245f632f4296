/*
 * Reads and replaces the output lines of one attendance report, identified by report name. Both
 * actions return an explicit JsonResult built with the PascalCase options rather than going
 * through Ok. The response therefore uses those serializer settings, and the read and write
 * responses share one shape.
 */
using ValdaVex.Infrastructure.Serialization;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.AttendanceReport;
using BeasBusiness.Models.Permission;
using Permission = BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.AttendanceReports;

/// <summary>
/// Manages attendance report output lines.
/// </summary>
[Tags("Attendance Reports")]
[RequirePermission(Permission.Scope.AttendanceReports)]
[Route("api/renriza/AttendanceReportLines")]
public class AttendanceReportLinesController : BaseODataController
{
    private readonly IAttendanceReportLinesRepository attendanceReportLinesService;

    public AttendanceReportLinesController(IAttendanceReportLinesRepository attendanceReportLinesService)
    {
        this.attendanceReportLinesService = attendanceReportLinesService;
    }

    /// <summary>
    /// Get all Attendance Report Lines as non-queryable.
    /// Requires 'attendance-reports' permission (Read).
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(List<AttendanceReportLineDto>), 200)]
public async Task<ActionResult> Get([FromQuery] string reportName)
{
    // The report name comes from the query string here but from the route in Put; the controller
    // does not check it before the lookup.
    var records = await attendanceReportLinesService.GetByReportAsync(reportName);
    return new JsonResult(records, RenrizaJsonOptions.PascalCase);
}
    /// <summary>
    /// Replace all Attendance Report Lines for a report.
    /// Requires 'attendance-reports' permission (Write).
    /// </summary>
    [HttpPut("{reportName}")]
    [RequirePermission(Permission.Scope.AttendanceReports, Permission.AccessLevel.Write)]
    [ProducesResponseType(typeof(List<AttendanceReportLineDto>), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Put(
        [FromRoute] string reportName, 
        [FromBody] List<AttendanceReportLineDto> lines)
    {
        // The whole body list is handed over together with the route name, and the response
        // carries what the repository returns, not the lines that were sent.
        var result = await attendanceReportLinesService.ReplaceAsync(reportName, lines);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }
}
