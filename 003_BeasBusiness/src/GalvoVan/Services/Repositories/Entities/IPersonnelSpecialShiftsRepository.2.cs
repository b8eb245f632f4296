/*
 * Declares reads and writes for personnel special shift entries.
 */
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPersonnelSpecialShiftsRepository
{
    IQueryable<PersonnelSpecialShiftDto> Get();

    /// <summary>
    /// Each entry is addressed by person id together with the datumId date, and update and delete
    /// use the same pair.
    /// </summary>
    Task<PersonnelSpecialShiftDto?> GetByKeyAsync(string persId, DateTime datumId);

    Task<PersonnelSpecialShiftDto> CreateAsync(PersonnelSpecialShiftDto dto, string currentUser);

    Task<PersonnelSpecialShiftDto?> UpdateAsync(string persId, DateTime datumId, PersonnelSpecialShiftDto dto, string currentUser);

    Task DeleteAsync(string persId, DateTime datumId);
}
