/*
 * Declares create, read, update and delete operations for attendance reports keyed by reportName.
 * Create and Update take currentUser; Delete does not.
 */
using BeasBusiness.Models.AttendanceReport;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for attendance reports (<c>B_RepZeiten</c>).
/// </summary>
public interface IAttendanceReportsRepository
{
    /// <summary>
    /// Returns an IQueryable, so callers can add filters and paging before the query runs.
    /// </summary>
    IQueryable<AttendanceReportDto> Get();
    Task<AttendanceReportDto?> GetByKeyAsync(string reportName);
    Task<AttendanceReportDto> CreateAsync(AttendanceReportDto dto, string currentUser);
    Task<AttendanceReportDto> UpdateAsync(string reportName, AttendanceReportDto dto, string currentUser);
    Task DeleteAsync(string reportName);
}
