/*
 * Declares a queryable read, a key lookup, and create, update and delete for personnel groups
 * keyed by a string.
 */
using BeasBusiness.Models.PersonnelGroup;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPersonnelGroupsRepository
{
    IQueryable<PersonnelGroupDto> Get();

    Task<PersonnelGroupDto?> GetByKeyAsync(string personnelGroup);

    /// <summary>
    /// Create and update take the acting user; delete does not.
    /// </summary>
    Task<PersonnelGroupDto> CreateAsync(PersonnelGroupDto dto, string currentUser);

    Task<PersonnelGroupDto?> UpdateAsync(string personnelGroup, PersonnelGroupDto dto, string currentUser);

    Task DeleteAsync(string personnelGroup);
}
