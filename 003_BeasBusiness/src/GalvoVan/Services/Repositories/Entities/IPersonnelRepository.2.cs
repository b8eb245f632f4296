/*
 * Declares a queryable read, a lookup by persId, and create, update and delete for personnel
 * records; every write except delete takes the acting user.
 */
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPersonnelRepository
{
    IQueryable<PersonnelDto> Get();

    Task<PersonnelDto?> GetByKeyAsync(string persId);

    Task<PersonnelDto> CreateAsync(PersonnelDto dto, string currentUser);

    Task<PersonnelDto?> UpdateAsync(string persId, PersonnelDto dto, string currentUser);

    Task DeleteAsync(string persId);
}
