/*
 * Declares create, read, update and delete access to personnel groups keyed by a string
 * personnelGroup. GetByKeyAsync may return null, and create and update take the acting user.
 */
using BeasBusiness.Models.PersonnelGroup;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPersonnelGroupsRepository
{
    IQueryable<PersonnelGroupDto> Get();
    Task<PersonnelGroupDto?> GetByKeyAsync(string personnelGroup);
    Task<PersonnelGroupDto> CreateAsync(PersonnelGroupDto dto, string currentUser);
    Task<PersonnelGroupDto> UpdateAsync(string personnelGroup, PersonnelGroupDto dto, string currentUser);
    Task DeleteAsync(string personnelGroup);
}
