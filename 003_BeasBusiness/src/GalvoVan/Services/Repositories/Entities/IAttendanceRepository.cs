/*
 * One person's attendance bookings: list by person, look up, create, update and delete them,
 * preview an unsaved draft, recalculate a person over a date range, and schedule the next batch
 * recalculation from a given day.
 */
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IAttendanceRepository
{
  Task<List<AttendanceDto>> GetByPersonAsync(string persId);
  /// <summary>
  /// The booking number is a double here, so callers cannot reuse the int key type that absence
  /// bookings use.
  /// </summary>
  Task<AttendanceDto?> GetByKeyAsync(double buchNrId);
  Task<AttendanceDto> CreateAsync(AttendanceDto dto, string? currentUser);
  /// <summary>Persists this row's changed attendance fields.</summary>
  Task<AttendanceDto> UpdateAsync(double buchNrId, AttendanceDto dto, string? currentUser);

  /// <summary>Deletes one booking.</summary>
  Task DeleteAsync(double buchNrId);

  /// <summary>
  /// Previews one booking without persisting anything.
  /// </summary>
  Task<AttendancePreviewDto> PreviewAsync(AttendanceDto draft);

  Task<int> RecalculateAsync(string persId, DateTime fromDate, DateTime toDate);

  Task<int> RecalculatePersonAsync(string persId, DateTime fromDate, DateTime toDate);

  Task ScheduleNextBatchRecalculationAsync(DateTime today);
}
