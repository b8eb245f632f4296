using BeasBusiness.Models.AttendanceReport;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Lines are handled per report name. There is no single-line update, only a whole replace.
/// </summary>
public interface IAttendanceReportLinesRepository
{
  /// <summary>Every line of one report.</summary>
  Task<List<AttendanceReportLineDto>> GetByReportAsync(string reportName);

  /// <summary>Replaces a report's lines with <paramref name="lines"/>.</summary>
  Task<List<AttendanceReportLineDto>> ReplaceAsync(string reportName, IReadOnlyList<AttendanceReportLineDto> lines);
}
