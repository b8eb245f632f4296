/*
 * Holds one item routing position with database-independent property names, carrying the same
 * ItemCode and PositionId pair and most of the fields of ItemRoutingDB. It leaves out the three
 * attachment columns and the creation and modification stamps, and a few property types differ
 * from the stored ones. Validate is its only behaviour. It reads the current property values, so
 * its result reflects only what has been filled in so far.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Item.ItemRouting;

internal class ItemRoutingDomain
{
    /// <summary>
    /// required makes object initializers set ItemCode and PositionId at compile time, but an empty
    /// or whitespace ItemCode still compiles, which is why Validate checks it again.
    /// </summary>
    public required string ItemCode { get; set; }
    public required int PositionId { get; set; }
    public string? PositionText { get; set; }
    public string? OperationCode { get; set; }
    public string? OperationDescription { get; set; }
    public string? OperationType { get; set; }
    public string? ResourceCode { get; set; }
    /// <summary>
    /// SetupTime and ProcessTime are non-nullable here although their stored columns allow null. A
    /// missing stored value must therefore be replaced with a number before it can be held, and an
    /// object created without setting them reads 0.
    /// </summary>
    public decimal SetupTime { get; set; }
    public decimal ProcessTime { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public string? IVersionFrom { get; set; }
    public string? IVersionTo { get; set; }
    public string? IVersionRange { get; set; }
    public decimal? ScrapPercent { get; set; }
    public decimal? ScrapFixedQty { get; set; }
    /// <summary>
    /// Holding FactorPerProductionUoM as decimal and QuantityPerTime as int reverses the stored
    /// types. A stored QuantityPerTime of 2.5 becomes 2 after an explicit cast.
    /// </summary>
    public decimal? FactorPerProductionUoM { get; set; }
    public string? ConfirmInUnits { get; set; }
    public int? SlaveOpBelongsToMaster { get; set; }
    public string? Flags { get; set; }
    public string? ShortVariantDef { get; set; }
    public string? BitmapName { get; set; }
    public int? ColorId { get; set; }
    public int? NonSynchronized { get; set; }
    public string? CostCenterId { get; set; }
    public string? TimeRecordingFlag { get; set; }
    public DateTime? TimeRecordingDate { get; set; }
    public decimal? SetupTime2 { get; set; }
    public decimal? AuxiliaryTime { get; set; }
    public decimal? PostProcessTime { get; set; }
    public decimal? Yield { get; set; }
    public decimal? Quantity { get; set; }
    public decimal? OverlapLimit { get; set; }
    public decimal? LotSize { get; set; }
    public decimal? PartialLotSize { get; set; }
    public string? WageGroup { get; set; }
    public string? ProcessingType { get; set; }
    public string? ProcessingTypeId { get; set; }
    public int? MultiMachineOperator { get; set; }
    public string? MultiMachineAllocation { get; set; }
    public decimal? MultiMachineAllocationQty { get; set; }
    public string? TimeType { get; set; }
    public int? QuantityPerTime { get; set; }
    public string? BdeFlag { get; set; }
    public string? ActiveFormula { get; set; }
    public string? Formula { get; set; }
    public string? CaftInfo { get; set; }
    public string? QualityControlId { get; set; }
    public string? VendorCode { get; set; }
    public decimal? ConfirmFactor { get; set; }
    public string? SubcontractItemCode { get; set; }
    public string? SubcontractFlag { get; set; }
    public decimal? SubcontractPrice { get; set; }
    public decimal? SubcontractPricePer { get; set; }
    public decimal? SubcontractMinPrice { get; set; }
    public decimal? SubcontractTransportPrice { get; set; }
    public int? SubcontractTransportPriceType { get; set; }
    public string? SubcontractCurrency { get; set; }
    public string? TimeTypeId { get; set; }
    public string? Milestone { get; set; }
    public string? SetupTimeTypeId { get; set; }
    public string? AuxiliaryTimeTypeId { get; set; }
    public string? PostProcessTimeTypeId { get; set; }
    public string? PersonnelTimeTypeId { get; set; }
    public string? Scripts { get; set; }
    public string? BeasVersion { get; set; }
    public int? SortId { get; set; }
    public string? Instructions { get; set; }
    public string? PurchaseOrderWarehouse { get; set; }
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

    /// <summary>
    /// Both checks run before anything is thrown, so the caller sees every problem at once. With
    /// both codes blank, the message is "ItemCode is required. ResourceCode is required." joined by
    /// one space, and a whitespace-only value such as "  " counts as missing. ResourceCode is
    /// required here even though the stored column allows null. PositionId and all other fields are
    /// not checked.
    /// </summary>
    public void Validate()
    {
        var errors = new List<string>();
        if (string.IsNullOrWhiteSpace(ItemCode))
            errors.Add("ItemCode is required.");
        if (string.IsNullOrWhiteSpace(ResourceCode))
            errors.Add("ResourceCode is required.");
        // An empty list means nothing is thrown, so a valid object simply returns and there is no
        // result value to inspect.
        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }
}
