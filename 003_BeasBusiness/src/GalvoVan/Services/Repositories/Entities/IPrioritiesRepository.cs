/*
 * Keys priorities by the string priorityId for lookup, update and delete; create and update also
 * take the acting user.
 */
using BeasBusiness.Models.Priority;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>Repository interface for priorities.</summary>
public interface IPrioritiesRepository
{
    IQueryable<PriorityDto> Get();

    Task<PriorityDto?> GetByKeyAsync(string priorityId);

    Task<PriorityDto> CreateAsync(PriorityDto dto, string currentUser);

    Task<PriorityDto?> UpdateAsync(string priorityId, PriorityDto dto, string currentUser);

    Task DeleteAsync(string priorityId);
}
