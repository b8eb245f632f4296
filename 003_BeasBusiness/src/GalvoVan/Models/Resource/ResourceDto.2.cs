/*
 * Carries a resource's master data to and from callers. This covers codes and descriptions,
 * capacity figures, and cost splits for processing, setup, post-processing, auxiliary and personal
 * time. It also covers scheduling flags, images, documents, consumables, branch, user-defined
 * fields, and creation and change stamps. Two nested lists carry document entries and consumables
 * alongside the flat fields. The class holds data only, and its validation bounds take effect only
 * where DataAnnotations validation is run on an instance.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Resource
{
    public class ResourceDto
    {
        /// <summary>
        /// MinLength(1) fails on an empty code but accepts whitespace. No upper length is declared
        /// here.
        /// </summary>
        [MinLength(1)]
        public required string Code { get; set; }
        public string? Description { get; set; }
        public string? ResourceType { get; set; }
        public string? CostCenterId { get; set; }
        public decimal? ProcessingTimePercent { get; set; }
        public decimal? SetupTimePercent { get; set; }
        public decimal? FullCostProcessing { get; set; }
        public decimal? OverheadProcessing { get; set; }
        public decimal? FullCostSetup { get; set; }
        public decimal? OverheadSetup { get; set; }
        /// <summary>
        /// Range bounds are inclusive and null passes. So 0, 24 and null are accepted, while 25 or
        /// -1 fail.
        /// </summary>
        [Range(0, 24)]
        public decimal? CapacityHoursPerDay { get; set; }
        /// <summary>
        /// MachinePersonCount accepts 0 through 9999 inclusive. Null passes because Range skips
        /// null values.
        /// </summary>
        [Range(0, 9999)]
        public decimal? MachinePersonCount { get; set; }
        /// <summary>
        /// Range(0, double.MaxValue) only rejects negatives. A decimal can never exceed
        /// double.MaxValue, so in practice there is no upper bound.
        /// </summary>
        [Range(0, double.MaxValue)]
        public decimal? TimeEfficiency { get; set; }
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
        /// <summary>
        /// CostExtended and the other int? switches keep null apart from 0, so an unset value
        /// differs from an explicit zero.
        /// </summary>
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
        /// <summary>
        /// Uses the same non-negative check as TimeEfficiency: -0.5 fails, while 0 and any positive
        /// value pass.
        /// </summary>
        [Range(0, double.MaxValue)]
        public decimal? TransitionTime { get; set; }
        public string? IsGroupResource { get; set; }
        public string? CapacityCheckLimit { get; set; }
        /// <summary>
        /// PoolLimit must lie between 0 and int.MaxValue, so the check only rules out negative
        /// limits.
        /// </summary>
        [Range(0, int.MaxValue)]
        public int? PoolLimit { get; set; }
        public string? MultiOrderOperation { get; set; }
        public int? SingleUser { get; set; }
        public int? SameStartEndTime { get; set; }
        public string? PreamblerId { get; set; }
        public string? Image1 { get; set; }
        public string? Image2 { get; set; }
        public string? Image3 { get; set; }
        public string? Documents { get; set; }
        /// <summary>
        /// Null and an empty list are different values for DocumentEntries and Consumables, so an
        /// absent list can be told apart from an empty one.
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
        public int? BranchId { get; set; }
        public string? BranchName { get; set; }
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
        /// <summary>
        /// The explicit null initializer matches the default, so the value stays null unless the
        /// caller sets it.
        /// </summary>
        public string? CopyTransitTimesFrom { get; set; } = null;
    }
}
