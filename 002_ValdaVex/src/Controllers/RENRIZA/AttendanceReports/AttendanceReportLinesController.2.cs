using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.AttendanceReport;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.AttendanceReports
{
	/// <summary>
	/// RENRIZA API-Controller for Attendance Report Lines
	/// </summary>
	/// <remarks>
	/// API-Controller for managing Attendance Report Lines.<br/>
	/// 
	/// Lines are scoped to their parent report by the report name.
	/// 
	/// </remarks>
	[Route("api/renriza/AttendanceReportLines")]
	[Tags("Attendance Reports")]
	[RequirePermission("attendance-reports", BeasBusiness.Models.Permission.AccessLevel.Read)]
	public class AttendanceReportLinesController : BaseODataController
	{
		private readonly IAttendanceReportLinesRepository attendanceReportLinesService;

		/// <summary>
		/// Constructor
		/// </summary>
		public AttendanceReportLinesController(IAttendanceReportLinesRepository attendanceReportLinesService)
		{
			this.attendanceReportLinesService = attendanceReportLinesService;
		}

		/// <summary>
		/// GET: api/renriza/AttendanceReportLines?reportName=...
		/// Returns the lines of one report.
		/// </summary>
		/// <param name="reportName">Parent report name</param>
		[HttpGet]
		[ProducesResponseType(typeof(List<AttendanceReportLineDto>), 200)]
		public async Task<ActionResult> Get([FromQuery] string reportName)
		{
			// Every line of the named report comes back at once; this action takes no OData
			// options, so the caller gets no filtering or paging.
			var lines = await attendanceReportLinesService.GetByReportAsync(reportName);
			// Serialised with the PascalCase options, not the default ones, so property names keep
			// their C# casing in the JSON.
			return new JsonResult(lines, RenrizaJsonOptions.PascalCase);
		}

		/// <summary>
		/// PUT: api/renriza/AttendanceReportLines/{reportName}
		/// Replaces the lines of a report with the given list.
		/// </summary>
		/// <param name="reportName">Parent report name</param>
		/// <param name="lines">Complete list of lines to persist</param>
		[HttpPut("{reportName}")]
		[RequirePermission("attendance-reports", BeasBusiness.Models.Permission.AccessLevel.CreateModifyDelete)]
		[ProducesResponseType(typeof(List<AttendanceReportLineDto>), 200)]
		[ProducesResponseType(400)]
		[ProducesResponseType(404)]
		public async Task<ActionResult> Put([FromRoute] string reportName, [FromBody] List<AttendanceReportLineDto> lines)
		{
			// The body is the complete set of lines, so a line left out of the list is not kept.
			// The name comes from the route, so lines cannot be moved to another report here.
			var result = await attendanceReportLinesService.ReplaceAsync(reportName, lines);
			// The result from the repository is what gets returned, not the request body, and it
			// uses the same PascalCase options as the GET.
			return new JsonResult(result, RenrizaJsonOptions.PascalCase);
		}
	}
}
