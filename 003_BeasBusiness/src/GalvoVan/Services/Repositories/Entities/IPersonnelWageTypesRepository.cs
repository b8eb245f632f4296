/*
 * Declares wage type rows keyed by persId, dateId and countId. Listing is done as a per-month list
 * chosen by jahr and monat rather than as a queryable.
 */
using BeasBusiness.Models.PersonnelWageType;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPersonnelWageTypesRepository
{
    Task<List<PersonnelWageTypeDto>> GetByMonthAsync(string persId, int jahr, int monat);
    Task<PersonnelWageTypeDto?> GetByKeyAsync(string persId, DateTime dateId, int countId);
    Task<PersonnelWageTypeDto> CreateAsync(PersonnelWageTypeDto dto, string currentUser);
    Task<PersonnelWageTypeDto> UpdateAsync(string persId, DateTime dateId, int countId, PersonnelWageTypeDto dto, string currentUser);
    Task DeleteAsync(string persId, DateTime dateId, int countId);
}
