/*
 * Carries item data across the public boundary as a flat set of nullable properties, wider than
 * ItemDomain. It adds manufacturer, last-purchase and valuation data, inventory weights, purchase
 * and sales dimensions with their unit ids, conversion factors and unit-of-measure entries. Every
 * property is nullable, so a partial payload binds and anything absent stays null. The only checks
 * are DataAnnotations length limits, which act only where a validator runs them, and StringLength
 * lets null through. ItemQuickCreateRequest is the minimal input that insists on a code and a name
 * within the same maximum lengths as ItemDto.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Item
{
    public class ItemDto
    {
        // === CORE IDENTIFICATION ===
        [StringLength(50)]
        public string? ItemCode { get; set; }
        /// <summary>
        /// Capped at 200 characters like ItemQuickCreateRequest.ItemName, but here an empty or null
        /// name passes.
        /// </summary>
        [StringLength(200)]
        public string? ItemName { get; set; }
        [StringLength(200)]
        public string? ForeignName { get; set; }
        /// <summary>
        /// MatchCode has no length limit here, though ItemDomain declares it non-nullable.
        /// </summary>
        public string? MatchCode { get; set; }
        /// <summary>
        /// FirmCode and ManufacturerName have no counterpart in ItemDomain.
        /// </summary>
        public short? FirmCode { get; set; }
        public string? ManufacturerName { get; set; }
        public short? ItemsGroupCode { get; set; }
        public int? Series { get; set; }

        // === CLASSIFICATION & LOCATION ===
        [StringLength(3)]
        public string? CountryOrigin { get; set; }
        /// <summary>
        /// At most 16 characters; StringLength sets no minimum, so an empty string also passes.
        /// </summary>
        [StringLength(16)]
        public string? AdditionalIdentifier { get; set; }
        public short? ShippingType { get; set; }
        public int? StandardItemIdentification { get; set; }
        public int? CommodityClassification { get; set; }

        // === VALIDITY & STATUS ===
        public DateTime? ActiveFrom { get; set; }
        public DateTime? ActiveTo { get; set; }
        /// <summary>
        /// ActiveRemarks and InactiveRemarks share a 30-character cap, whereas ItemRemarks has
        /// none.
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
        /// Named without the Code suffix used by ItemDomain.InventoryUoMCode; InventoryUoMName and
        /// InventoryUoMEntry sit alongside it with nothing tying the three together.
        /// </summary>
        public string? InventoryUoM { get; set; }
        /// <summary>
        /// UgpEntry and UoMGroupEntry are separate int? properties, and neither is kept in step
        /// with the other here.
        /// </summary>
        public int? UgpEntry { get; set; }
        /// <summary>
        /// A one-character limit: a value like "AB" fails, while null and an empty string pass;
        /// TreeType follows the same rule.
        /// </summary>
        [StringLength(1)]
        public string? ProcurementMethod { get; set; }
        [StringLength(1)]
        public string? TreeType { get; set; }
        public string? ItemType { get; set; }
        /// <summary>
        /// Warehouse codes longer than 8 characters fail validation.
        /// </summary>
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

        public string? Valid { get; set; }

        public string? Frozen { get; set; }

        public DateTime? CreateDate { get; set; }

        public DateTime? UpdateDate { get; set; }
        /// <summary>
        /// ScrapTable, IVersion, RawMaterial, MaterialGroup, WareHouseRule and CalculationSchema
        /// correspond by name to ItemDomain's Code-suffixed properties.
        /// </summary>
        public string? ScrapTable { get; set; }
        public decimal? Scrap { get; set; }
        public string? IVersion { get; set; }

        public string? RawMaterial { get; set; }

        public string? MaterialGroup { get; set; }
        public string? WareHouseRule { get; set; }
        public string? CalculationSchema { get; set; }

        public string? PictureName { get; set; }

        public string? SellItem { get; set; }
        public string? PurchaseItem { get; set; }
        public string? InventoryItem { get; set; }

        /// <summary>
        /// Single character at most, like ProcurementMethod and TreeType.
        /// </summary>
        [StringLength(1)]
        public string? PlanningSystem { get; set; }

        public string? IssueMethod { get; set; }
        public string? Phantom { get; set; }

        public decimal? MinOrderQuantity { get; set; }
        /// <summary>
        /// OrderMultiple has no ItemDomain counterpart.
        /// </summary>
        public decimal? OrderMultiple { get; set; }
        public decimal? ReorderQuantity { get; set; }

        public string? SetGlAccountsBy { get; set; }
        public string? ValuationMethod { get; set; }

        public string? ManageInventoryByWarehouse { get; set; }

        public string? InventoryUoMName { get; set; }

        public string? CountingUoM { get; set; }
        public string? CountingUoMName { get; set; }

        public decimal? ItemsPerCountingUnit { get; set; }

        /// <summary>
        /// Each inventory weight comes as a value, unit text and unit id, and nothing keeps the
        /// three consistent.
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
        /// Separate from CountryOrigin above, which is capped at 3 characters; this one has no
        /// limit and is the only one ItemDomain has.
        /// </summary>
        public string? CountryOfOrigin { get; set; }

        public decimal? ShelfLife { get; set; }

        public decimal? CalculationPrice { get; set; }

        public int? VersionControl { get; set; }

        public string? Accumulation { get; set; }

        public string? ProductionUoM { get; set; }
        /// <summary>
        /// Kept as one unparsed string, and no structure is checked here.
        /// </summary>
        public string? ShortVariantDefinitionsRaw { get; set; }
        public int? UoMGroupEntry { get; set; }

        public decimal? PurchaseLength { get; set; }
        public decimal? PurchaseWidth { get; set; }
        public decimal? PurchaseHeight { get; set; }

        /// <summary>
        /// Rounding defaults are plain int? values with no range check.
        /// </summary>
        public int? WorkOrderRoundTypeDefault { get; set; }
        public int? WorkOrderRoundDecDefault { get; set; }
        /// <summary>
        /// Conversion factors accept any decimal, including zero or negatives, and nothing here
        /// rejects them.
        /// </summary>
        public decimal? PurchaseConversionFactor { get; set; }

        public string? SA { get; set; }
        public string? AdvancedRuleType { get; set; }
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
        /// Second set of purchase dimensions; each value has a matching short? unit id in the block
        /// below.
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

        /// <summary>
        /// Sales dimensions follow the same value plus unit-id layout as the purchase ones.
        /// </summary>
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

    /// <summary>
    /// Minimal create payload: both properties are required, so an object initializer that omits
    /// either does not compile.
    /// </summary>
    public class ItemQuickCreateRequest
    {
        /// <summary>
        /// Together the attributes allow 1 to 50 characters: "" fails and a 51-character code
        /// fails, while "   " passes because only length is measured.
        /// </summary>
        [MinLength(1)]
        [StringLength(50)]
        public required string ItemCode { get; set; }
        /// <summary>
        /// Same rule with a 200-character ceiling, matching ItemDto.ItemName.
        /// </summary>
        [MinLength(1)]
        [StringLength(200)]
        public required string ItemName { get; set; }
    }
}
