/*
 * Serves first, last, previous and next navigation over attendance reports, keyed by ReportName.
 * The repository's IQueryable is queried by the shared base endpoints.
 */
using System.Linq.Expressions;
using ValdaVex.Controllers.System.Navigation;
using BeasBusiness.Models.AttendanceReport;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation
{
    [ApiController]
    [Route("api/system/navigation/attendance-reports")]
    [Tags("Navigation")]
    public class AttendanceReportsNavigationController : BaseNavigationController<AttendanceReportDto>
    {
        private readonly IAttendanceReportsRepository attendanceReportsService;
        public AttendanceReportsNavigationController(IAttendanceReportsRepository attendanceReportsService)
        {
            this.attendanceReportsService = attendanceReportsService;
        }

        protected override IQueryable<AttendanceReportDto> GetQuery() => attendanceReportsService.Get();

        /// <summary>
        /// The name is the key, so reports sharing a name behave as one step. Previous and next
        /// filter strictly below or above the current key, which skips past any duplicates.
        /// </summary>
        protected override Expression<Func<AttendanceReportDto, string>> GetKeySelector() => x => x.ReportName;
    }
}
