using BeasBusiness.Models.AttendanceReport;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Replace-all repository for attendance report lines (<c>B_RepZeiten_Zeilen</c>).
/// </summary>
public interface IAttendanceReportLinesRepository
{
    /// <summary>
    /// Keyed by the report's name alone. No order is promised here, unlike ReplaceAsync, whose
    /// result is sorted by LineIndex.
    /// </summary>
    Task<List<AttendanceReportLineDto>> GetByReportAsync(string reportName);

    /// <summary>
    /// Replaces every line of the report with <paramref name="lines"/>. The result
    /// is sorted by <c>LineIndex</c>, so its positional <c>AreaId</c> stays correct
    /// when freshly inserted lines are derived from it.
    /// </summary>
    Task<List<AttendanceReportLineDto>> ReplaceAsync(string reportName, IReadOnlyList<AttendanceReportLineDto> lines);
}
