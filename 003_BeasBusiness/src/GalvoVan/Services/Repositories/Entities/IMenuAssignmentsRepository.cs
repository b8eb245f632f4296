/*
 * Declares storage of menu assignments that link a target type and id to an optional preset with a
 * priority.
 */
using BeasBusiness.Models.Menu;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IMenuAssignmentsRepository
{
    Task<IReadOnlyList<MenuAssignmentDto>> GetAllAsync();
    Task<MenuAssignmentDto> UpsertAsync(string targetType, string targetId, string? presetId, int priority);
    Task DeleteAsync(string targetType, string targetId);
}
