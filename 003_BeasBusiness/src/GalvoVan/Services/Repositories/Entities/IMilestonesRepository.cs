/*
 * Declares create, read, update and delete access to milestones keyed by a string code.
 * GetByKeyAsync may return null, and create and update take the acting user.
 */
using BeasBusiness.Models.Milestone;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IMilestonesRepository
{
    IQueryable<MilestoneDto> Get();
    Task<MilestoneDto?> GetByKeyAsync(string code);
    Task<MilestoneDto> CreateAsync(MilestoneDto dto, string currentUser);
    Task<MilestoneDto> UpdateAsync(string code, MilestoneDto dto, string currentUser);
    Task DeleteAsync(string code);
}
