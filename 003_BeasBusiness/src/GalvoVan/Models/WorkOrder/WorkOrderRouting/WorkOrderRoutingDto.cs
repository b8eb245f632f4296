/*
 * Carries a full routing line, including many fields that WorkOrderRoutingDomain does not declare,
 * such as GoodQuantity, the cost rates, Attachment1 to Attachment3 and the audit values. The class
 * has no methods, so its only rules are `required` on the three keys and its Range attributes. An
 * object initializer must set the `required` keys, and the Range attributes act only when
 * DataAnnotations validation runs over the object. A null value passes any Range check, so every
 * optional number may stay unset. String fields carry no length or presence rules here, unlike the
 * checks in WorkOrderRoutingDomain.Validate.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderRouting;

public class WorkOrderRoutingDto
{
    /// <summary>
    /// Attribute arguments cannot be decimal, so the bounds are written as doubles. This constant
    /// is the lower bound for Utilization and OperationCount, so 0 fails there while 0.000001
    /// passes.
    /// </summary>
    private const double SmallestPositive = 0.000001;

    /// <summary>
    /// DocEntry is the only key that must be at least 1, so a value left at the int default of 0
    /// fails. LineNumber and PosId accept 0.
    /// </summary>
    [Range(1, int.MaxValue)] public required int DocEntry { get; set; }

    [Range(0, int.MaxValue)] public required int LineNumber { get; set; }

    [Range(0, int.MaxValue)] public required int PosId { get; set; }

    public string? Description { get; set; }

    /// <summary>
    /// Closed is a bool and reads false when unset. Active and Bde are strings with no length rule
    /// here.
    /// </summary>
    public bool Closed { get; set; }

    public string? Active { get; set; }

    public string? Bde { get; set; }

    public DateTime? StartDate { get; set; }

    /// <summary>
    /// There is no length or presence rule here, so a null or 25-character ResourceId passes this
    /// type's validation yet fails WorkOrderRoutingDomain.Validate.
    /// </summary>
    public string? ResourceId { get; set; }

    /// <summary>
    /// Range(0d, double.MaxValue) rejects any negative value, such as -0.5, and accepts 0.
    /// </summary>
    [Range(0d, double.MaxValue)]
    public decimal? PlannedSetupTime { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? PlannedRunTime { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? HandlingTime { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? TeardownTime { get; set; }

    /// <summary>
    /// Unlike the fields with a zero floor, 0 fails here. With SmallestPositive as the bound,
    /// 0.0000005 fails and 0.000001 passes.
    /// </summary>
    [Range(SmallestPositive, double.MaxValue)]
    public decimal? Utilization { get; set; }

    [Range(SmallestPositive, double.MaxValue)]
    public decimal? OperationCount { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? QuantityPer { get; set; }

    /// <summary>
    /// TimePerQuantity and ColorId have no Range, so negative values pass.
    /// </summary>
    public int? TimePerQuantity { get; set; }

    public int? ColorId { get; set; }

    public string? BitmapName { get; set; }

    public string? PositionText { get; set; }

    public string? ThTimeTypeId { get; set; }

    public string? TnTimeTypeId { get; set; }

    public string? TrTimeTypeId { get; set; }

    public string? TimeTypeId { get; set; }

    public string? PTimeTypeId { get; set; }

    public string? OperationCode { get; set; }

    /// <summary>
    /// OverlapLimit has no Range, so unlike the decimals around it, it accepts negative values.
    /// </summary>
    public decimal? OverlapLimit { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? ScrapFixedQty { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? ScrapPercent { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? LotSize { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? PartialLotSize { get; set; }

    public string? QualityControlId { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? ConfirmFactor { get; set; }

    public string? ConfirmInUnits { get; set; }

    public string? MultiMachineAllocation { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? MultiMachineAllocationQty { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? SetupTime2 { get; set; }

    public int? OriginalPositionId { get; set; }

    public string? TimeRecordingFlag { get; set; }

    public DateTime? TimeRecordingDate { get; set; }

    public string? ModuleId { get; set; }

    public string? WageGroup { get; set; }

    public string? ProcessingType { get; set; }

    /// <summary>
    /// This is declared short?, so it cannot hold values beyond the 16-bit range.
    /// </summary>
    public short? MultiMachineRequirement { get; set; }

    public string? TimeTypeCode { get; set; }

    public string? SubcontractFlag { get; set; }

    public string? PhantomAssemblyGroup { get; set; }

    public int? PhantomAssemblyGroupPosition { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? PhantomAssemblyGroupQuantity { get; set; }

    public string? PhantomAssemblyGroupUom { get; set; }

    public string? PersonId { get; set; }

    public int? ProjectUid { get; set; }

    public int? StartDateFixed { get; set; }

    public DateTime? MilestoneDate { get; set; }

    public string? Milestone { get; set; }

    /// <summary>
    /// This is a bool here but an int? in WorkOrderRoutingDomain, and an unset value reads false.
    /// </summary>
    public bool ResourceOptimization { get; set; }

    public int? CostExtended { get; set; }

    public string? CostCenterId { get; set; }

    public string? Instructions { get; set; }

    public bool LoginBlock { get; set; }

    public bool BlockClosingWithLessQty { get; set; }

    public bool InvisibleInPostCalculation { get; set; }

    /// <summary>
    /// Int fields such as SlaveOpBelongsToMaster, StartDateFixed and ProjectUid carry no Range.
    /// </summary>
    public int? SlaveOpBelongsToMaster { get; set; }

    public string? VendorCode { get; set; }

    public string? SubcontractItemCode { get; set; }

    /// <summary>
    /// The subcontract amounts must not be negative. SubcontractTransportPriceType below has no
    /// Range.
    /// </summary>
    [Range(0d, double.MaxValue)]
    public decimal? SubcontractPrice { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? SubcontractPricePer { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? SubcontractMinPrice { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? SubcontractTransportPrice { get; set; }

    public int? SubcontractTransportPriceType { get; set; }

    public string? SubcontractCurrency { get; set; }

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

    public string? PurchaseOrderWarehouse { get; set; }

    public string? OperationType { get; set; }

    public string? Attachment1 { get; set; }

    public string? Attachment2 { get; set; }

    public string? Attachment3 { get; set; }

    public DateTime? EndDate { get; set; }

    public DateTime? TotalStartDate { get; set; }

    public DateTime? TotalEndDate { get; set; }

    /// <summary>
    /// Number and SortId have no Range check.
    /// </summary>
    public int? Number { get; set; }

    public int? SortId { get; set; }

    public string? Booked { get; set; }

    public string? Provided { get; set; }

    public DateTime? ActualTime { get; set; }

    /// <summary>
    /// GoodQuantity through TimeGrade carry no Range, so negative values pass, unlike the cost
    /// fields further down.
    /// </summary>
    public decimal? GoodQuantity { get; set; }

    public decimal? GoodQuantityRu { get; set; }

    public decimal? ScrapQuantityActual { get; set; }

    public decimal? ScrapQuantityActualRu { get; set; }

    public int? ReceiptCount { get; set; }

    public decimal? WorkTime { get; set; }

    public decimal? TimeGrade { get; set; }

    public DateTime? WaitStartDate { get; set; }

    public DateTime? WaitEndDate { get; set; }

    public DateTime? TransferStartDate { get; set; }

    public DateTime? TransferEndDate { get; set; }

    public int? RowNumber { get; set; }

    public string? StructureInfo { get; set; }

    public DateTime? CloseDate { get; set; }

    public string? CloseFrom { get; set; }

    public string? MilestoneReceiptUser1 { get; set; }

    public string? MilestoneReceiptUser2 { get; set; }

    public string? MilestoneReceiptText { get; set; }

    /// <summary>
    /// Every cost and percent field from here to TimeTypeVkPercent's neighbours has 0 as its floor
    /// and no upper cap, so a percent of 150 passes.
    /// </summary>
    [Range(0d, double.MaxValue)]
    public decimal? MarginalCostPerMinute { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? FullCostPerMinute { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? SetupCostGk { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? SetupCostVk { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? TeardownCostGk { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? TeardownCostVk { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? HandlingCostGk { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? HandlingCostVk { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? PersonCostGk { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? PersonCostVk { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? TimeTypeGkPercent { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? TimeTypeVkPercent { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? SetupTimeTypeGkPercent { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? SetupTimeTypeVkPercent { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? TeardownTimeTypeGkPercent { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? TeardownTimeTypeVkPercent { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? HandlingTimeTypeGkPercent { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? HandlingTimeTypeVkPercent { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? PersonTimeTypeGkPercent { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal? PersonTimeTypeVkPercent { get; set; }

    /// <summary>
    /// Released and the audit values that follow carry no attributes.
    /// </summary>
    public string? Released { get; set; }

    public DateTime? CreatedTimestamp { get; set; }

    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }

    public string? ModifiedUser { get; set; }
}
