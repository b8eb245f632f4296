/*
 * Manages resource groups by code: filtered queries, CRUD, ordering, optimization members and a
 * calendar view over a date range.
 */
using BeasBusiness.Models.ResourceGroup;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IResourceGroupsRepository
{
    /// <summary>
    /// Both filters default to null, so callers may omit either one.
    /// </summary>
    IQueryable<ResourceGroupDto> Get(string? search = null, IReadOnlyCollection<string>? resources = null);
    Task<ResourceGroupDto> GetByKeyAsync(string code);
    Task<ResourceGroupDto> CreateAsync(ResourceGroupDto dto, string currentUser);
    Task<ResourceGroupDto> UpdateAsync(string code, ResourceGroupDto dto, string currentUser);
    Task DeleteAsync(string code);
    /// <summary>
    /// The order of the list carries the new group order.
    /// </summary>
    Task ReorderAsync(IReadOnlyList<string> orderedCodes, string currentUser);
    Task<List<ResourceOptimizationMemberDto>> GetOptimizationAsync(string code);
    /// <summary>
    /// Writes take OptimizationMemberInput items, while reads return ResourceOptimizationMemberDto.
    /// </summary>
    Task UpdateOptimizationAsync(string code, IReadOnlyList<OptimizationMemberInput> members, string currentUser);
    Task<List<ResourceCalendarDto>> GetCalendarAsync(string code, DateTime from, DateTime to);
}
