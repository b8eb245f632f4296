/*
 * Carries item master data as a public transfer shape that is wider than ItemDomain: it adds
 * manufacturer, last-purchase, valuation and purchase/sales dimension fields that ItemDomain
 * lacks. Every property is nullable, so a payload can set any subset. The DataAnnotations only
 * constrain values that are present, capping string lengths and keeping Scrap at zero or above.
 * The attributes take effect only when a validator such as Validator.TryValidateObject or model
 * binding checks the instance.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Item;

public class ItemDto
{
    /// <summary>
    /// Same 50-character cap as ItemQuickCreateRequest.ItemCode, but here null passes because
    /// StringLength accepts null.
    /// </summary>
    [StringLength(50)]
    public string? ItemCode { get; set; }
    /// <summary>
    /// 200 characters, matching ItemQuickCreateRequest.ItemName.
    /// </summary>
    [StringLength(200)]
    public string? ItemName { get; set; }
    [StringLength(200)]
    public string? ForeignName { get; set; }
    public string? MatchCode { get; set; }
    public short? FirmCode { get; set; }
    public string? ManufacturerName { get; set; }
    public short? ItemsGroupCode { get; set; }
    public int? Series { get; set; }

    /// <summary>
    /// Three-character limit. CountryOfOrigin further down is a separate property with no limit,
    /// and it is the only one of the two that ItemDomain has.
    /// </summary>
    [StringLength(3)]
    public string? CountryOrigin { get; set; }

    [StringLength(16)]
    public string? AdditionalIdentifier { get; set; }

    public short? ShippingType { get; set; }
    public int? StandardItemIdentification { get; set; }
    public int? CommodityClassification { get; set; }
    public DateTime? ActiveFrom { get; set; }
    public DateTime? ActiveTo { get; set; }

    /// <summary>
    /// ActiveRemarks and InactiveRemarks are capped at 30 characters, while ItemDomain's same-named
    /// properties carry no attribute at all.
    /// </summary>
    [StringLength(30)]
    public string? ActiveRemarks { get; set; }
    public DateTime? InactiveFrom { get; set; }
    public DateTime? InactiveTo { get; set; }

    [StringLength(30)]
    public string? InactiveRemarks { get; set; }
    public string? ItemRemarks { get; set; }

    [StringLength(254)]
    public string? BarCode { get; set; }
    public decimal? OnHand { get; set; }
    public decimal? IsCommitted { get; set; }
    public decimal? OnOrder { get; set; }
    /// <summary>
    /// ItemDomain names its property InventoryUoMCode, so copying by exact property name leaves
    /// this unset.
    /// </summary>
    public string? InventoryUoM { get; set; }
    public int? UgpEntry { get; set; }

    /// <summary>
    /// One character. ItemDomain.Validate compares its property of the same name against exactly
    /// "B", so a "b" copied over unchanged would select the Make list there.
    /// </summary>
    [StringLength(1)]
    public string? ProcurementMethod { get; set; }
    [StringLength(1)]
    public string? TreeType { get; set; }
    public string? ItemType { get; set; }
    [StringLength(8)]
    public string? DefaultWarehouse { get; set; }
    public string? PreferredVendor { get; set; }
    public int? LeadTime { get; set; }
    public decimal? AvgPrice { get; set; }
    public decimal? LastPurchasePrice { get; set; }
    public string? LastPurchaseCurrency { get; set; }
    public DateTime? LastMovementDate { get; set; }
    public decimal? LastValuatedPrice { get; set; }
    public DateTime? LastValuationDate { get; set; }
    public decimal? NetWeight { get; set; }
    public string? ManageBatchNumbers { get; set; }
    public string? ManageSerialNumbers { get; set; }
    /// <summary>
    /// Valid and Frozen are plain strings with no length check.
    /// </summary>
    public string? Valid { get; set; }
    public string? Frozen { get; set; }
    public DateTime? CreateDate { get; set; }
    public DateTime? UpdateDate { get; set; }

    /// <summary>
    /// ScrapTable, IVersion, RawMaterial, MaterialGroup, WareHouseRule and CalculationSchema drop
    /// the Code suffix that ItemDomain's ScrapTableCode, IVersionCode, RawMaterialCode and the rest
    /// carry. Copying by exact property name therefore pairs none of them.
    /// </summary>
    public string? ScrapTable { get; set; }
    /// <summary>
    /// Range with double bounds: null passes, 0 passes, -0.01 fails, and the upper bound is
    /// effectively unlimited.
    /// </summary>
    [Range(0, double.MaxValue)]
    public decimal? Scrap { get; set; }
    public string? IVersion { get; set; }
    public string? RawMaterial { get; set; }
    public string? MaterialGroup { get; set; }
    public string? WareHouseRule { get; set; }
    public string? CalculationSchema { get; set; }
    public string? PictureName { get; set; }

    /// <summary>
    /// SellItem, PurchaseItem and InventoryItem are strings rather than bools, with no length
    /// limit, so any value binds.
    /// </summary>
    public string? SellItem { get; set; }
    public string? PurchaseItem { get; set; }
    public string? InventoryItem { get; set; }
    /// <summary>
    /// One character, like ProcurementMethod and TreeType.
    /// </summary>
    [StringLength(1)]
    public string? PlanningSystem { get; set; }
    public string? IssueMethod { get; set; }
    public string? Phantom { get; set; }

    public decimal? MinOrderQuantity { get; set; }
    public decimal? OrderMultiple { get; set; }
    public int? ToleranceDays { get; set; }
    public decimal? ReorderQuantity { get; set; }
    public string? SetGlAccountsBy { get; set; }
    public string? ValuationMethod { get; set; }
    public string? ManageInventoryByWarehouse { get; set; }
    public string? InventoryUoMName { get; set; }
    public string? CountingUoM { get; set; }
    public string? CountingUoMName { get; set; }
    public decimal? ItemsPerCountingUnit { get; set; }
    /// <summary>
    /// Inventory weights come as a value, a unit text and a unit id. These and the purchase and
    /// sales length, width, height, volume, weight and packaging fields below have no ItemDomain
    /// property of the same name.
    /// </summary>
    public decimal? InventoryWeight1 { get; set; }
    public string? InventoryWeight1Unit { get; set; }
    public short? InventoryWeight1UnitId { get; set; }
    public decimal? InventoryWeight2 { get; set; }
    public string? InventoryWeight2Unit { get; set; }
    public short? InventoryWeight2UnitId { get; set; }
    public decimal? MinInventory { get; set; }
    public decimal? MaxInventory { get; set; }
    public string? PurchaseUoM { get; set; }
    public string? SalesUoM { get; set; }
    public string? PurchaseLengthUoM { get; set; }
    public string? PurchaseWidthUoM { get; set; }
    public string? PurchaseHeightUoM { get; set; }
    public decimal? LotSize { get; set; }
    public decimal? CalcLotSize { get; set; }
    public decimal? CalcLotSizeProductionUnit { get; set; }
    public string? DinStandard { get; set; }
    public string? DrawingNumber { get; set; }
    public int? BeasLeadTime { get; set; }
    public string? Disposition { get; set; }
    public string? ResponsiblePerson { get; set; }
    public string? CostCenter { get; set; }
    public int? LotSizeProductionUoM { get; set; }
    public string? BatchSerialDetermination { get; set; }
    public string? ProductionRelease { get; set; }
    public string? MPS { get; set; }
    public int? Priority { get; set; }
    public decimal? SpecificGravity { get; set; }
    public decimal? GrossWeight { get; set; }
    /// <summary>
    /// Separate from CountryOrigin above; this is the name ItemDomain uses.
    /// </summary>
    public string? CountryOfOrigin { get; set; }
    public decimal? ShelfLife { get; set; }
    /// <summary>
    /// ItemDomain calls this ExpirationDefinitionCode.
    /// </summary>
    public string? ExpirationDefinition { get; set; }
    public decimal? CalculationPrice { get; set; }
    public int? VersionControl { get; set; }
    public string? Accumulation { get; set; }
    public string? ProductionUoM { get; set; }
    public string? ShortVariantDefinitionsRaw { get; set; }

    /// <summary>
    /// UgpEntry above and UoMGroupEntry here are separate properties, and nothing in this class
    /// keeps them in step.
    /// </summary>
    public int? UoMGroupEntry { get; set; }
    public decimal? PurchaseLength { get; set; }
    public decimal? PurchaseWidth { get; set; }
    public decimal? PurchaseHeight { get; set; }
    public int? WorkOrderRoundTypeDefault { get; set; }
    public int? WorkOrderRoundDecDefault { get; set; }
    public decimal? PurchaseConversionFactor { get; set; }
    public string? SA { get; set; }
    public string? AutoSerialOnReceipt { get; set; }
    public decimal? SalesConversionFactor { get; set; }
    public int? PurchaseUoMEntry { get; set; }
    public int? SalesUoMEntry { get; set; }
    public string? NoDiscountGroups { get; set; }
    public short? IssuePrimarilyBy { get; set; }
    public string? ManagementMethod { get; set; }
    public int? PricingUnit { get; set; }
    public int? InventoryUoMEntry { get; set; }
    public string? TaxCodeAR { get; set; }

    /// <summary>
    /// Purchase dimensions come as a decimal value and a short UnitId sharing the same name stem.
    /// </summary>
    public decimal? PurchaseHeight2 { get; set; }
    public decimal? PurchaseLength2 { get; set; }
    public decimal? PurchaseWidth2 { get; set; }
    public decimal? PurchaseVolume { get; set; }
    public decimal? PurchaseWeight1 { get; set; }
    public decimal? PurchaseWeight2 { get; set; }
    public short? PurchaseHeight2UnitId { get; set; }
    public short? PurchaseLength2UnitId { get; set; }
    public short? PurchaseWidth2UnitId { get; set; }
    public short? PurchaseVolumeUnitId { get; set; }
    public short? PurchaseWeight1UnitId { get; set; }
    public short? PurchaseWeight2UnitId { get; set; }
    public string? PurchasePackagingUoM { get; set; }
    public decimal? PurchaseQuantityPerPackage { get; set; }

    public decimal? SalesHeight1 { get; set; }
    public decimal? SalesHeight2 { get; set; }
    public decimal? SalesLength1 { get; set; }
    public decimal? SalesLength2 { get; set; }
    public decimal? SalesWidth1 { get; set; }
    public decimal? SalesWidth2 { get; set; }
    public decimal? SalesVolume { get; set; }
    public decimal? SalesWeight2 { get; set; }
    public short? SalesHeight1UnitId { get; set; }
    public short? SalesHeight2UnitId { get; set; }
    public short? SalesLength1UnitId { get; set; }
    public short? SalesLength2UnitId { get; set; }
    public short? SalesWidth1UnitId { get; set; }
    public short? SalesWidth2UnitId { get; set; }
    public short? SalesVolumeUnitId { get; set; }
    public short? SalesWeight1UnitId { get; set; }
    public short? SalesWeight2UnitId { get; set; }
    public string? SalesPackagingUoM { get; set; }
    public decimal? SalesQuantityPerPackage { get; set; }

}
