/*
 * Attendance reports keyed by report name: a queryable list, a lookup by name, create and update
 * taking the current user, and delete.
 */
using BeasBusiness.Models.AttendanceReport;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IAttendanceReportsRepository
{
  IQueryable<AttendanceReportDto> Get();
  Task<AttendanceReportDto?> GetByKeyAsync(string reportName);

  Task<AttendanceReportDto> CreateAsync(AttendanceReportDto dto, string? currentUser);
  Task<AttendanceReportDto?> UpdateAsync(string reportName, AttendanceReportDto dto, string? currentUser);

  Task DeleteAsync(string reportName);
}
