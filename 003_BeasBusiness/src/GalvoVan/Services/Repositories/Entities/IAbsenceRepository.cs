using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// currentUser may be null on create and update.
/// </summary>
public interface IAbsenceRepository
{
  Task<List<AbsenceDto>> GetByPersonAsync(string persId);
  /// <summary>
  /// Null when no absence has this id. Absences are keyed by int, persons by string.
  /// </summary>
  Task<AbsenceDto?> GetByKeyAsync(int buchNrId);
  /// <summary>Books a new absence for one person.</summary>
  Task<AbsenceDto> CreateAsync(AbsenceDto dto, string? currentUser);
  /// <summary>Persists one person's changed absence row.</summary>
  Task<AbsenceDto> UpdateAsync(int buchNrId, AbsenceDto dto, string? currentUser);
  Task DeleteAsync(int buchNrId);

  /// <summary>Workdays in the span.</summary>
  Task<int> CountWorkdaysAsync(DateTime from, DateTime to);

  /// <summary>The start date plus <paramref name="workdays"/> counted the same way as
  /// <see cref="CountWorkdaysAsync"/>, or null.</summary>
  Task<DateTime?> AddWorkdaysAsync(DateTime from, int workdays);
}
