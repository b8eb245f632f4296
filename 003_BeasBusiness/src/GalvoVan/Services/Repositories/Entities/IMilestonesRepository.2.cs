/*
 * Declares a queryable read, a lookup by string code, and create, update and delete for
 * milestones; create and update record the acting user.
 */
using BeasBusiness.Models.Milestone;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IMilestonesRepository
{
    IQueryable<MilestoneDto> Get();

    Task<MilestoneDto?> GetByKeyAsync(string code);

    Task<MilestoneDto> CreateAsync(MilestoneDto dto, string currentUser);

    Task<MilestoneDto?> UpdateAsync(string code, MilestoneDto dto, string currentUser);

    Task DeleteAsync(string code);
}
