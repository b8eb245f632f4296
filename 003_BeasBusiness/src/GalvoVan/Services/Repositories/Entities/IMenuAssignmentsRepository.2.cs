/*
 * Lists, upserts and deletes assignments, each addressed by a pair of target type and target id.
 */
using BeasBusiness.Models.Menu;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>Repository for menu preset assignments (<c>MKQ_MENU_ASSIGNMENT</c>).</summary>
public interface IMenuAssignmentsRepository
{
    Task<IReadOnlyList<MenuAssignmentDto>> GetAllAsync();
    /// <summary>
    /// The preset id may be null, and the returned assignment may be null too.
    /// </summary>
    Task<MenuAssignmentDto?> UpsertAsync(string targetType, string targetId, string? presetId, int priority);
    Task DeleteAsync(string targetType, string targetId);
}
