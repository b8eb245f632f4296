using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.ResourceGroup;

/// <summary>
/// API shape of a resource group. It repeats the columns of ResourceGroupDB and adds computed
/// fields that no table column holds, namely ResourceCount, the capacity figures, the Planned and
/// IsOverloaded flags, and the placeholder fields. Those have to be filled in by whatever builds
/// the DTO. They are non-nullable value types, so if they are not set they read as 0 or false
/// instead of null.
/// </summary>
public class ResourceGroupDto
{
    /// <summary>
    ///     Code of resource group (primary key).
    /// </summary>
    [MinLength(1)]
    public required string Code { get; set; }

    /// <summary>
    ///     Description of resource group.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    ///     Timestamp of creation.
    /// </summary>
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>
    ///     User who created.
    /// </summary>
    public string? CreatedUser { get; set; }

    /// <summary>
    ///     Timestamp of modification.
    /// </summary>
    public DateTime? ModifiedTimestamp { get; set; }

    /// <summary>
    ///     User who modified.
    /// </summary>
    public string? ModifiedUser { get; set; }

    /// <summary>
    ///     Optimized sort order.
    /// </summary>
    public int? OptimizedSort { get; set; }

    /// <summary>
    ///     Bitmap ID for visual representation.
    /// </summary>
    public string? BitmapId { get; set; }

    /// <summary>
    ///     Color ID.
    /// </summary>
    public int? ColorId { get; set; }

    /// <summary>
    ///     User defined field 1.
    /// </summary>
    public string? UDF1 { get; set; }

    /// <summary>
    ///     User defined field 2.
    /// </summary>
    public string? UDF2 { get; set; }

    /// <summary>
    ///     User defined field 3.
    /// </summary>
    public string? UDF3 { get; set; }

    /// <summary>
    ///     User defined field 4.
    /// </summary>
    public string? UDF4 { get; set; }

    /// <summary>
    ///     Number of resources in this group (for display in list views).
    /// </summary>
    public int ResourceCount { get; set; }

    /// <summary>
    ///     Planned capacity hours (SOLLKAPSTDTAG) for the requested planning period.
    /// </summary>
    public decimal PlannedCapacityHours { get; set; }

    /// <summary>
    ///     Visible capacity weight of the group (Σ machine persons × capacity per day),
    ///     regardless of whether the group carries a planned capacity.
    ///     Use this for prominence scaling; use <see cref="PlannedCapacityHours"/>
    ///     when reasoning about planned hours (over-commit math).
    /// </summary>
    public decimal ActualCapacityHours { get; set; }

    /// <summary>
    ///     True when the group has planned capacity (0..1 in the grey bar).
    /// </summary>
    public bool Planned { get; set; }

    /// <summary>
    ///     True when raw allocated hours exceed the visible capacity of the group
    ///     in the current view window. Raw allocation may double-book the same
    ///     operation across multiple resources; consumers should treat this as
    ///     a "highlight" signal, not a strict capacity gate.
    /// </summary>
    public bool IsOverloaded { get; set; }

    /// <summary>
    ///     Code of the placeholder resource that the group's Hop is anchored on
    ///     (= the resource CREATE_ARBPL auto-creates when this resource group is
    ///     added). Always populated for resource-group rows.
    /// </summary>
    public string? PlaceholderCode { get; set; }

    /// <summary>
    ///     <c>Optimized_ID</c> of the group's Hop ("placeholder" pseudo-resource
    ///     in PLSwimlanes). Used as the anchor of the team-arc for overloaded
    ///     teams (<c>PLHops.ParentOperation_ID = Hop.ID</c>). Null when the
    ///     group has no Hop yet — the UI then falls back to direct operation
    ///     arcs.
    /// </summary>
    public int? PlaceholderOptimizedId { get; set; }
}

/// <summary>
///     One member of a resource group as shown in the group-resources
///     sub-panel — a compact (Code, Description) pair without the
///     capacity roll-up that <see cref="ResourceGroupDto"/> mixes in.
/// </summary>
public class ResourceOptimizationMemberDto
{
    /// <summary>
    ///     Resource code.
    /// </summary>
    public required string Code { get; set; }

    /// <summary>
    ///     Resource description, or null when the text is not set.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    ///     PLSwimlanes <c>Optimized_ID</c> of the matching row, or
    ///     <c>null</c> when the resource has not been pinned to the
    ///     sparse preventive-optimize table yet.
    /// </summary>
    public int? OptimizedId { get; set; }

    /// <summary>
    ///     Row-level display order inside <c>PLSwimlanes</c> and the
    ///     direct display order in <c>PLResourceGroupOptimized</c>.
    ///     Both come from the same column. Meaningless without join,
    ///     which is fine: we never compare values across resources.
    /// </summary>
    public int? OptimizedSort { get; set; }
}

/// <summary>
///     One row of a bulk-overwrite call — a resource member of the group
///     plus the boolean "should participate in the optimize pass" flag.
///     Used by <c>POST /api/ResourceGroup/{code}/overwrite-optimization-members</c>.
/// </summary>
public class OptimizationMemberInput
{
    /// <summary>
    ///     Resource code.
    /// </summary>
    public required string Code { get; set; }

    /// <summary>
    ///     True → ensure the row exists in <c>PLResourceGroupOptimized</c>
    ///     (and <c>PLSwimlanes</c> via the trigger). False → remove from
    ///     <c>PLResourceGroupOptimized</c>; the row in <c>PLSwimlanes</c>
    ///     stays but falls out of the Gantt.
    /// </summary>
    public bool Participate { get; set; }
}
