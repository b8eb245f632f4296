/*
 * Defines the public operation data object. It repeats every scalar member of OperationDB under
 * the same names and types, but without column mappings, lengths or precision. It adds display
 * members for the linked resource and operation type, plus two subcontract settings that the
 * entity lacks. Only Code carries a validation attribute.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Operation;

public class OperationDto
{
    /// <summary>
    /// MinLength(1) rejects an empty Code when the object is validated, and treats null as valid.
    /// No upper limit is declared, so a 21-character code passes here even though it exceeds the 20
    /// characters OperationDB models for the key.
    /// </summary>
    [MinLength(1)] public required string Code { get; set; }
    public string? MatchCode { get; set; }
    public string? Description { get; set; }
    public string? ResourceId { get; set; }
    /// <summary>
    /// ResourceDescription, and OperationTypeColorId through ResourceBitmapId below, have no
    /// matching OperationDB property, so a member-by-member copy from the entity leaves them null.
    /// </summary>
    public string? ResourceDescription { get; set; }
    public string? MachiningType { get; set; }
    public string? OperationType { get; set; }
    public int? OperationTypeColorId { get; set; }
    public string? OperationTypeBitmapId { get; set; }
    public string? OperationTypeDescription { get; set; }
    public int? ResourceColorId { get; set; }
    public string? ResourceBitmapId { get; set; }
    public decimal? SetupTime { get; set; }
    public decimal? ProductionTime { get; set; }

    public decimal? PostProductionTime { get; set; }

    public decimal? SingleTime { get; set; }

    public decimal? SetupTime2 { get; set; }

    public decimal? Utilization { get; set; }

    public decimal? Quantity { get; set; }

    public decimal? QuantityPer { get; set; }

    public int? QuantityTimeUnit { get; set; }

    public decimal? NumberOfLotSizes { get; set; }

    public decimal? PartialLotSize { get; set; }

    public decimal? OverlapLimit { get; set; }

    public string? ProcessingTypeId { get; set; }

    public string? WageGroup { get; set; }

    public string? TimeRecordingType { get; set; }

    public DateTime? TimeRecordingDate { get; set; }

    public string? TimeType { get; set; }

    public string? DataCollection { get; set; }

    public decimal? ScrapFactor { get; set; }

    public decimal? QuantityScrap { get; set; }

    public string? MultiMachineOccupation { get; set; }

    public decimal? MultiMachineOccupationCount { get; set; }

    public decimal? MultiMachineRequirement { get; set; }

    public string? Subcontract { get; set; }
    /// <summary>
    /// SubcontractFromItem and PriceListConsider also have no OperationDB counterpart, so nothing
    /// from the entity fills them and values set here have no entity column to go to.
    /// </summary>
    public int? SubcontractFromItem { get; set; }
    public int? PriceListConsider { get; set; }

    public string? SubcontractItemCode { get; set; }

    public decimal? SubcontractPrice { get; set; }

    public decimal? SubcontractPricePer { get; set; }

    public decimal? SubcontractMinPrice { get; set; }

    public decimal? SubcontractTransportPrice { get; set; }

    public int? SubcontractTransportPriceType { get; set; }

    public string? SubcontractCurrency { get; set; }

    public string? CardCode { get; set; }

    public string? TimeTypeId { get; set; }

    public string? ProductionTimeTypeId { get; set; }

    public string? SetupTimeTypeId { get; set; }

    public string? ProductionTimeTypeId2 { get; set; }

    public string? PostProductionTimeTypeId { get; set; }

    public string? QcId { get; set; }

    public string? ActiveFormula { get; set; }

    public string? Formula { get; set; }

    public string? Milestone { get; set; }

    public int? PreCalcInvisible { get; set; }

    public int? WorkOrderInvisible { get; set; }

    public int? WorkOrderLock { get; set; }

    public int? MinQuantityLock { get; set; }

    public int? PostCalcInvisible { get; set; }

    public int? Cancel { get; set; }

    public string? RawMaterialUnitId { get; set; }

    /// <summary>
    /// No precision is declared here, so a value such as 0.0000000000001 is held in full; only
    /// OperationDB limits it to 12 decimals.
    /// </summary>
    public decimal? RawMaterialFactor { get; set; }

    public string? Flags { get; set; }

    public string? CaftInfo { get; set; }

    public string? Image1 { get; set; }

    public string? Image2 { get; set; }

    public string? Image3 { get; set; }

    public string? Scripts { get; set; }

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
    /// The audit members are ordinary settable properties, so any creation or modification values
    /// can be put into this object.
    /// </summary>
    public DateTime? CreatedTimestamp { get; set; }

    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }

    public string? ModifiedUser { get; set; }
}
