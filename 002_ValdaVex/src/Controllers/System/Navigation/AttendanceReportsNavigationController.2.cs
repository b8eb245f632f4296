/*
 * Exposes first, last, previous and next key lookup over attendance reports, ordered by report
 * name. The inherited endpoints combine the repository query from GetQuery with the key from
 * GetKeySelector.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.AttendanceReport;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation API for AttendanceReports entity
/// Provides First, Last, Previous, Next endpoints for record navigation
/// </summary>
[ApiController]
[Route("api/system/navigation/attendance-reports")]
[Tags("Navigation")]
public class AttendanceReportsNavigationController : BaseNavigationController<AttendanceReportDto>
{
    private readonly IAttendanceReportsRepository _attendanceReportsService;

    public AttendanceReportsNavigationController(IAttendanceReportsRepository attendanceReportsService)
    {
        _attendanceReportsService = attendanceReportsService;
    }

    protected override IQueryable<AttendanceReportDto> GetQuery()
    {
        return _attendanceReportsService.Get();
    }

    protected override Expression<Func<AttendanceReportDto, string>> GetKeySelector()
    {
        // ReportName is the navigation key, so two reports with the same name share one position.
        // Next from that name skips past both to the next larger name.
        return x => x.ReportName;
    }
}
