using BeasBusiness.Models.ResourceGroup;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Resource groups; the filtered query accepts an optional search text and an optional resource
/// list, both ignored when null.
/// </summary>
public interface IResourceGroupsRepository
{
    /// <summary>
    /// Passing null for either filter leaves that filter off; the result stays composable for
    /// OData.
    /// </summary>
    IQueryable<ResourceGroupDto> Get(string? search = null, IReadOnlyCollection<string>? resources = null);
    Task<ResourceGroupDto?> GetByKeyAsync(string code);
    Task<ResourceGroupDto> CreateAsync(ResourceGroupDto dto, string currentUser);
    Task<ResourceGroupDto> UpdateAsync(string code, ResourceGroupDto dto, string currentUser);
    /// <summary>
    /// Deletion takes only the code and no acting user.
    /// </summary>
    Task DeleteAsync(string code);

    /// <summary>
    /// Saves the manual order of the resource groups: each group gets
    /// <c>Sequence = position in orderedCodes</c> (1-based).
    /// Codes not contained in the list keep their Sequence (appended at
    /// the end when sorting alphabetically on their own).
    /// </summary>
    Task ReorderAsync(IReadOnlyList<string> orderedCodes, string currentUser);

    /// <summary>
    /// Returns the members of a resource group including the
    /// optimization fields (dialog "Optimierungsparameter ..."). ORSC.FixedAf
    /// is evaluated: a member is fixed when FixedAf is empty OR >= today.
    /// </summary>
    Task<List<ResourceOptimizationMemberDto>> GetOptimizationAsync(string code);

    /// <summary>
    /// Saves the optimization fields (Capacity, FixedAf, Penalty, Percent) of
    /// the group members while keeping Resource and, if present, WhsCode.
    /// </summary>
    Task UpdateOptimizationAsync(string code,
        IReadOnlyList<OptimizationMemberInput> members, string currentUser);

    /// <summary>
    /// Calendar entries of a resource group in the date range
    /// [<paramref name="from"/>; <paramref name="to"/>], sorted by
    /// date and shift. Shift times are only loaded for the distinct
    /// shifts of the range (ORSH = aggregates/index-optimized).
    /// </summary>
    Task<List<ResourceCalendarDto>> GetCalendarAsync(string code,
        DateTime from, DateTime to);
}
