using BeasBusiness.Models.AbsenceType;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Unlike absences, create and update here require a non-null currentUser.
/// </summary>
public interface IAbsenceTypesRepository
{
  IQueryable<AbsenceTypeDto> Get();
  /// <summary>Resolves an absence type by its id, or null if no such type exists.</summary>
  Task<AbsenceTypeDto?> GetByKeyAsync(string absenceReasonId);

  Task<AbsenceTypeDto> CreateAsync(AbsenceTypeDto dto, string currentUser);
  /// <summary>
  /// Null when no absence type has this id to update.
  /// </summary>
  Task<AbsenceTypeDto?> UpdateAsync(string absenceReasonId, AbsenceTypeDto dto, string currentUser);

  /// <summary>Removes an absence type.</summary>
  Task DeleteAsync(string absenceReasonId);
}
