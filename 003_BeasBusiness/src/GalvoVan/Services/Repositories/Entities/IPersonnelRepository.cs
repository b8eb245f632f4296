/*
 * Declares create, read, update and delete access to personnel keyed by a string persId.
 * CreateAsync also accepts an optional copyFrom argument that defaults to null.
 */
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPersonnelRepository
{
    IQueryable<PersonnelDto> Get();
    Task<PersonnelDto?> GetByKeyAsync(string persId);
    Task<PersonnelDto> CreateAsync(PersonnelDto dto, string currentUser, string? copyFrom = null);
    Task<PersonnelDto> UpdateAsync(string persId, PersonnelDto dto, string currentUser);
    Task DeleteAsync(string persId);
}
