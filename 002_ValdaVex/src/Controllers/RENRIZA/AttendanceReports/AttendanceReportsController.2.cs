using ValdaVex.Others.Authorization;
using BeasBusiness.Models.AttendanceReport;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.AttendanceReports
{
	/// <summary>
	/// RENRIZA API-Controller for Attendance Report definitions
	/// </summary>
	/// <remarks>
	/// API-Controller for managing Attendance Report definitions.<br/>
	/// 
	/// - OData query support (e.g. ?$filter=..., ?$orderby=..., ?$top=..., ?$skip=...)
	/// </remarks>
	[Route("api/renriza/AttendanceReports")]
	[Tags("Attendance Reports")]
	[RequirePermission("attendance-reports", BeasBusiness.Models.Permission.AccessLevel.Read)]
	public class AttendanceReportsController : BaseODataController
	{
		private readonly IAttendanceReportsRepository attendanceReportsService;

		/// <summary>
		/// Constructor
		/// </summary>
		public AttendanceReportsController(IAttendanceReportsRepository attendanceReportsService)
		{
			this.attendanceReportsService = attendanceReportsService;
		}

		/// <summary>
		/// GET: api/renriza/AttendanceReports
		/// </summary>
		/// 
		/// Supports OData query parameters:
		/// - $filter: Filter results (e.g., ?$filter=ReportName eq 'X')
		/// - $orderby: Sort results (e.g., ?$orderby=ReportName)
		/// - $top: Limit number of results (e.g., ?$top=10)
		/// - $skip: Skip number of results (e.g., ?$skip=20)
		/// - $select: Select specific properties (e.g., ?$select=ReportName)
		/// 
		[HttpGet]
		[ProducesResponseType(typeof(IQueryable<AttendanceReportDto>), 200)]
		public ActionResult<IQueryable<AttendanceReportDto>> Get()
		{
			// The query is handed back unexecuted, so any $filter, $orderby, $top or $skip applied
			// by the OData layer runs against it rather than against a list already in memory.
			return Ok(attendanceReportsService.Get());
		}

		/// <summary>
		/// GET: api/renriza/AttendanceReports/{key}
		/// </summary>
		/// <param name="key">Attendance Report name</param>
		[HttpGet("{key}")]
		[ProducesResponseType(typeof(AttendanceReportDto), 200)]
		[ProducesResponseType(404)]
		public async Task<ActionResult<AttendanceReportDto>> Get(
			[FromRoute] string key)
		{
			var entity = await attendanceReportsService.GetByKeyAsync(key);
			if (entity == null)
			{
				// A null from the repository becomes a 404 that names the entity and the key it
				// was looked up by.
				return RENRIZANotFound("Attendance Report", ("ReportName", key));
			}
			return Ok(entity);
		}

		/// <summary>
		/// Creating needs edit rights. This attribute is added on top of the class-level read
		/// requirement.
		/// </summary>
		[HttpPost]
		[RequirePermission("attendance-reports", BeasBusiness.Models.Permission.AccessLevel.CreateModifyDelete)]
		[ProducesResponseType(typeof(AttendanceReportDto), 201)]
		[ProducesResponseType(400)]
		[ProducesResponseType(409)]
		public async Task<ActionResult<AttendanceReportDto>> Post([FromBody] AttendanceReportDto dto)
		{
			// The current user is passed on to the repository along with the data.
			string currentUser = GetCurrentUser();

			var entity = await attendanceReportsService.CreateAsync(dto, currentUser);
			// The Location header is built from the ReportName the repository returns. It points
			// at Get with the key parameter, which the single-report overload accepts, so a report
			// name must work as a route value.
			return CreatedAtAction(nameof(Get), new { key = entity.ReportName }, entity);
		}

		/// <summary>
		/// PUT: api/renriza/AttendanceReports/{key}
		/// Updates the Attendance Report
		/// </summary>
		/// <param name="key">Attendance Report name</param>
		/// <param name="dto">Full attendance report data to persist</param>
		/// 
		[HttpPut("{key}")]
		[RequirePermission("attendance-reports", BeasBusiness.Models.Permission.AccessLevel.CreateModifyDelete)]
		[ProducesResponseType(typeof(AttendanceReportDto), 200)]
		[ProducesResponseType(400)]
		[ProducesResponseType(404)]
		public async Task<ActionResult<AttendanceReportDto>> Put(
			[FromRoute] string key,
			[FromBody] AttendanceReportDto dto)
		{
			string currentUser = GetCurrentUser();

			// The key in the route names the report to change. Any not-found or conflict result is
			// left to the repository, because nothing is checked here before it returns 200.
			var entity = await attendanceReportsService.UpdateAsync(key, dto, currentUser);
			return Ok(entity);
		}

		/// <summary>
		/// DELETE: api/renriza/AttendanceReports/{key}
		/// </summary>
		/// <param name="key">Attendance Report name</param>
		[HttpDelete("{key}")]
		[RequirePermission("attendance-reports", BeasBusiness.Models.Permission.AccessLevel.CreateModifyDelete)]
		[ProducesResponseType(204)]
		[ProducesResponseType(404)]
		[ProducesResponseType(409)]
		public async Task<ActionResult> Delete(
			[FromRoute] string key)
		{
			// Whether the report exists is not checked here, so a 404 or 409 must come from the
			// repository.
			await attendanceReportsService.DeleteAsync(key);
			return NoContent();
		}
	}
}
