namespace BeasBusiness.Models.ResourceGroup;

/// <summary>
/// One candidate resource-group member of an optimization layer, with its
/// current participation state: participating <c>OPTIMIZED_ID = -1</c>,
/// excluded <c>-2</c>, or not a member at all (<c>OptimizedId</c> is null).
/// </summary>
public class ResourceOptimizationMemberDto
{
    /// <summary>
    /// Code identifies the resource group.
    /// </summary>
    public required string Code { get; set; }
    public string? Description { get; set; }
    /// <summary>
    /// -1 means participating, -2 means excluded, and null means not a member, so a null value must
    /// not be treated as excluded.
    /// </summary>
    public int? OptimizedId { get; set; }
    public int? OptimizedSort { get; set; }
}

/// <summary>A single member's desired participation state:
/// <c>participate = true</c> writes a processed (<c>-1</c>) junction row,
/// <c>false</c> an excluded (<c>-2</c>) one.</summary>
public class OptimizationMemberInput
{
    /// <summary>
    /// There is no third state here, so an input can only add or switch membership and cannot
    /// represent removing a member.
    /// </summary>
    public required string Code { get; set; }
    public bool Participate { get; set; }
}
