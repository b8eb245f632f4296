/*
 * Declares special shift rows for a person, keyed by persId and a datumId date. The query is
 * already scoped to one persId, and create and update take the acting user.
 */
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPersonnelSpecialShiftsRepository
{
    IQueryable<PersonnelSpecialShiftDto> Get(string persId);
    Task<PersonnelSpecialShiftDto?> GetByKeyAsync(string persId, DateTime datumId);
    Task<PersonnelSpecialShiftDto> CreateAsync(PersonnelSpecialShiftDto dto, string currentUser);
    Task<PersonnelSpecialShiftDto> UpdateAsync(string persId, DateTime datumId, PersonnelSpecialShiftDto dto, string currentUser);
    Task DeleteAsync(string persId, DateTime datumId);
}
