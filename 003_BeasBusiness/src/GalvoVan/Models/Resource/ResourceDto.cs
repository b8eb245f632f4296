/*
 * Declares the data shapes for resources sent to and from callers. ResourceDto is the full master
 * record, with validation attributes on capacity, count, efficiency, transition time and pool
 * fields. The smaller classes each carry only a code plus one view: live operation state, planned
 * capacity, a status string, or a single usage entry.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Resource;

public class ResourceDto
{
    /// <summary>
    /// MinLength(1) rejects an empty code. The required modifier forces the code to be set when the
    /// object is built.
    /// </summary>
    [MinLength(1)]
    public required string Code { get; set; }
    public string? Description { get; set; }
    public string? ResourceType { get; set; }
    public string? CostCenterId { get; set; }
    /// <summary>
    /// The percent and cost fields have no Range attribute, so negative values pass validation.
    /// </summary>
    public decimal? ProcessingTimePercent { get; set; }
    public decimal? SetupTimePercent { get; set; }
    public decimal? FullCostProcessing { get; set; }
    public decimal? OverheadProcessing { get; set; }
    public decimal? FullCostSetup { get; set; }
    public decimal? OverheadSetup { get; set; }
    /// <summary>
    /// This range is inclusive at both ends: 24 passes and 24.5 fails. A null value is not checked
    /// by Range, so it passes.
    /// </summary>
    [Range(0, 24)] public decimal? CapacityHoursPerDay { get; set; }
    /// <summary>
    /// The count must be between 0 and 9999, inclusive.
    /// </summary>
    [Range(0, 9999)] public decimal? MachinePersonCount { get; set; }
    /// <summary>
    /// With double.MaxValue as the upper bound, this only rejects negative values. The same rule
    /// applies to TransitionTime.
    /// </summary>
    [Range(0, double.MaxValue)] public decimal? TimeEfficiency { get; set; }
    public string? Group { get; set; }
    public string? ResponsiblePerson { get; set; }
    public string? Location { get; set; }
    public decimal? MarginalDirectLabor { get; set; }
    public decimal? MarginalIndirectLabor { get; set; }
    public decimal? MarginalOtherLabor { get; set; }
    public decimal? MarginalDepreciationLabor { get; set; }
    public decimal? MarginalAllocationLabor { get; set; }
    public decimal? FixedDirectLabor { get; set; }
    public decimal? FixedIndirectLabor { get; set; }
    public decimal? FixedOtherLabor { get; set; }
    public decimal? FixedDepreciationLabor { get; set; }
    public decimal? FixedAllocationLabor { get; set; }
    public int? CostExtended { get; set; }
    public decimal? ProcessingFullCost { get; set; }
    public decimal? ProcessingOverhead { get; set; }
    public string? ProcessingTimeTypeId { get; set; }
    public string? SetupTimeTypeId { get; set; }
    public decimal? PostProcessingFullCost { get; set; }
    public decimal? PostProcessingOverhead { get; set; }
    public string? PostProcessingTimeTypeId { get; set; }
    public decimal? AuxiliaryFullCost { get; set; }
    public decimal? AuxiliaryOverhead { get; set; }
    public string? AuxiliaryTimeTypeId { get; set; }
    public int? PersonalCostActive { get; set; }
    public decimal? PersonalCostOverhead { get; set; }
    public decimal? PersonalCostFullCost { get; set; }
    public string? PersonalTimeTypeId { get; set; }
    public DateTime? CostValidFrom { get; set; }
    public string? Outsourcing { get; set; }
    [Range(0, double.MaxValue)] public decimal? TransitionTime { get; set; }
    public string? IsGroupResource { get; set; }
    public string? CapacityCheckLimit { get; set; }
    /// <summary>
    /// Pool limit may be zero or any positive int. Negative values fail validation.
    /// </summary>
    [Range(0, int.MaxValue)] public int? PoolLimit { get; set; }
    public string? MultiOrderOperation { get; set; }
    public int? SingleUser { get; set; }
    public int? SameStartEndTime { get; set; }
    public string? PreamblerId { get; set; }
    public string? Image1 { get; set; }
    public string? Image2 { get; set; }
    public string? Image3 { get; set; }
    public string? Documents { get; set; }
    /// <summary>
    /// DocumentEntries and Consumables are nullable lists, so consumers must handle null as well as
    /// an empty list.
    /// </summary>
    public List<ResourceDocumentEntryDto>? DocumentEntries { get; set; }
    public List<ResourceConsumableDto>? Consumables { get; set; }
    public decimal? MinLotSize { get; set; }
    public decimal? MaxLotSize { get; set; }
    public int? ApsView { get; set; }
    public int? CapacityPlanning { get; set; }
    public int? ColorId { get; set; }
    public int? OptimizedSort { get; set; }
    public int? OptimizedId { get; set; }
    public string? Active { get; set; }
    public int? NotDivideTime { get; set; }
    public string? BitmapId { get; set; }
    public string? LayerPlan { get; set; }
    /// <summary>
    /// BranchName travels next to BranchId, so callers can show it without a second lookup.
    /// </summary>
    public int? BranchId { get; set; }
    public string? BranchName { get; set; }
    /// <summary>
    /// UDF1 through UDF15 are free-text fields with no length check at this level.
    /// </summary>
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }
    public string? UDF5 { get; set; }
    public string? UDF6 { get; set; }
    public string? UDF7 { get; set; }
    public string? UDF8 { get; set; }
    public string? UDF9 { get; set; }
    public string? UDF10 { get; set; }
    public string? UDF11 { get; set; }
    public string? UDF12 { get; set; }
    public string? UDF13 { get; set; }
    public string? UDF14 { get; set; }
    public string? UDF15 { get; set; }
    public string? Remark { get; set; }
    public string? PurchaseOrderWarehouse { get; set; }
    public string? WmsProductionLine { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
    public string? CopyTransitTimesFrom { get; set; }
}

/// <summary>
/// Operational snapshot of one resource, keyed only by its code.
/// </summary>
public class ResourceOperationalDto
{
    public required string Code { get; set; }
    public string? RegisteredBy { get; set; }
    public DateTime? LoggedInSince { get; set; }
    public decimal? Reservation { get; set; }
    /// <summary>
    /// IsOverloaded is a plain bool, so it is false unless it is set.
    /// </summary>
    public bool IsOverloaded { get; set; }
}

/// <summary>
/// Planned capacity for one resource. PlannedCapacityHours is not nullable, so it is 0 when unset.
/// </summary>
public class ResourceSchedulingDto
{
    public required string Code { get; set; }
    public decimal PlannedCapacityHours { get; set; }
}

/// <summary>
/// Pairs a resource code with a status. Both must be set when the object is constructed.
/// </summary>
public class ResourceStatusDto
{
    public required string Code { get; set; }
    public required string Status { get; set; }
}

/// <summary>
/// Describes one place where a resource is referenced. All fields except Category are optional.
/// </summary>
public class ResourceUsageEntryDto
{
    /// <summary>
    /// Category defaults to an empty string rather than null.
    /// </summary>
    public string Category { get; set; } = "";
    public string? Context { get; set; }
    public string? Reference { get; set; }
    public string? Description { get; set; }
}
