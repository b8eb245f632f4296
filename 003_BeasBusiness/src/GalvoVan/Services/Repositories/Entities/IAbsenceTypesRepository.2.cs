/*
 * Declares create, read, update and delete operations for absence reasons, keyed by the string
 * absenceReasonId and exchanged as AbsenceTypeDto.
 */
using BeasBusiness.Models;
using BeasBusiness.Models.AbsenceType;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for absence reasons (<c>DC_FehltageGr</c>).
/// </summary>
public interface IAbsenceTypesRepository
{
    IQueryable<AbsenceTypeDto> Get();
    /// <summary>
    /// The nullable result lets callers tell a missing reason apart from a found one.
    /// </summary>
    Task<AbsenceTypeDto?> GetByKeyAsync(string absenceReasonId);
    Task<AbsenceTypeDto> CreateAsync(AbsenceTypeDto dto, string currentUser);
    Task<AbsenceTypeDto> UpdateAsync(string absenceReasonId, AbsenceTypeDto dto, string currentUser);
    Task DeleteAsync(string absenceReasonId);
}
