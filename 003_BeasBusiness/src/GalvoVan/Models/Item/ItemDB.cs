/*
 * Maps the item master table OITM to an Entity Framework Core entity keyed by ItemCode. Each
 * property maps one column, and the column names are given explicitly because most of them differ
 * from the property names. Scalar foreign-key properties are paired with virtual reference
 * navigations to manufacturer, units, vendor, scrap table, version, raw material, material group,
 * warehouse rule, calculation schema and expiration definition, so queries can load those rows
 * with Include, or on first access when lazy-loading proxies are configured. Three collections
 * point the other way, to bill-of-materials lines, routing operations and per-warehouse rows. The
 * class holds no logic; lengths, precision and relationships come only from its attributes.
 */
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Models.ExpirationDefinition;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Models.Item.ItemWarehouse;
using BeasBusiness.Models.Item.MaterialGroup;
using BeasBusiness.Models.Item.RawMaterial;
using BeasBusiness.Models.Item.ScrapTable;
using BeasBusiness.Models.LengthUnit;
using BeasBusiness.Models.Manufacturer;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Models.Warehouse.WarehouseRule;
using BeasBusiness.Models.WeightUnit;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Item
{
    /// <summary>
    /// Tags the entity with resource key "items", category "Inventory" and module "Items"; what is
    /// granted or checked for it is decided wherever PermissionResource is read, not here. Both
    /// [PrimaryKey] here and [Key] on the property name ItemCode, so they must be changed together
    /// if the key ever changes.
    /// </summary>
    [PermissionResource("items", Category = "Inventory", Module = "Items")]
    [Table("OITM")]
    [PrimaryKey(nameof(ItemCode))]
    internal class ItemDB
    {
        /// <summary>
        /// The required modifier makes every object initializer set ItemCode, so no entity can be
        /// built without its key. StringLength(50) sets the model's maximum length, and
        /// data-annotation validation rejects a longer code.
        /// </summary>
        [Key]
        [Column(nameof(ItemCode))]
        [StringLength(50)]
        public required string ItemCode { get; set; }

        [StringLength(200)]
        [Column(nameof(ItemName))]
        public string? ItemName { get; set; }

        [Column("FrgnName")]
        [StringLength(200)]
        public string? ForeignName { get; set; }

        /// <summary>
        /// ItemsGroupCode has no navigation property, so a join to the item group must be written
        /// by hand in the query.
        /// </summary>
        [Column("ItmsGrpCod")]
        public short? ItemsGroupCode { get; set; }

        [Column("FirmCode")]
        public short? FirmCode { get; set; }
        /// <summary>
        /// The attribute names FirmCode as the key of this navigation, so FirmCode and Manufacturer
        /// describe one relationship; keep them consistent when both are assigned on the same
        /// entity.
        /// </summary>
        [ForeignKey(nameof(FirmCode))]
        public virtual ManufacturerDB? Manufacturer { get; set; }

        [Column("Series")]
        public int? Series { get; set; }

        [Column("SWW")]
        [StringLength(16)]
        public string? AdditionalIdentifier { get; set; }

        [Column("ShipType")]
        public short? ShippingType { get; set; }

        [Column("StdItemId")]
        public int? StandardItemIdentification { get; set; }

        [Column("CommClass")]
        public int? CommodityClassification { get; set; }

        /// <summary>
        /// ActiveFrom/ActiveTo and InactiveFrom/InactiveTo are independent nullable columns.
        /// Nothing here checks that From precedes To, or that these ranges agree with the Valid and
        /// Frozen flags further down.
        /// </summary>
        [Column("validFrom")]
        public DateTime? ActiveFrom { get; set; }

        [Column("validTo")]
        public DateTime? ActiveTo { get; set; }

        [StringLength(30)]
        [Column("ValidComm")]
        public string? ActiveRemarks { get; set; }

        [Column("frozenFrom")]
        public DateTime? InactiveFrom { get; set; }

        [Column("frozenTo")]
        public DateTime? InactiveTo { get; set; }

        [StringLength(30)]
        [Column("FrozenComm")]
        public string? InactiveRemarks { get; set; }

        [Column("UserText")]
        public string? ItemRemarks { get; set; }

        [StringLength(254)]
        [Column("CodeBars")]
        public string? BarCode { get; set; }

        /// <summary>
        /// Precision(19, 6) allows 19 digits with 6 after the point, leaving 13 before it; 1234.5
        /// is held as 1234.500000, and a seventh decimal cannot be stored. The same precision is
        /// repeated on most quantities, prices and measures below.
        /// </summary>
        [Precision(19, 6)]
        [Column("OnHand")]
        public decimal? OnHand { get; set; }

        [Precision(19, 6)]
        [Column("IsCommited")]
        public decimal? IsCommitted { get; set; }

        [Precision(19, 6)]
        [Column("OnOrder")]
        public decimal? OnOrder { get; set; }

        [Column("InvntryUom")]
        [StringLength(100)]
        public string? InventoryUoMCode { get; set; }
        /// <summary>
        /// InventoryUoM joins on this string code, while CountingUoMRef below joins on the integer
        /// CountingUoMEntry. Both target UnitOfMeasureSapDB, so EF models them as two separate
        /// relationships to the same entity type.
        /// </summary>
        [ForeignKey(nameof(InventoryUoMCode))]
        public virtual UnitOfMeasureSapDB? InventoryUoM { get; set; }

        /// <summary>
        /// This integer column is distinct from the text column CountingUoM and from
        /// InventoryUoMEntry further down; each maps its own column, and nothing in this class
        /// keeps them in step.
        /// </summary>
        [Column("INUoMEntry")]
        public int? CountingUoMEntry { get; set; }
        [ForeignKey(nameof(CountingUoMEntry))]
        public virtual UnitOfMeasureSapDB? CountingUoMRef { get; set; }

        /// <summary>
        /// Each inventory weight is stored as a value plus a separate unit id that carries a
        /// WeightUnitDB navigation. The number means nothing without its unit, so copy or change
        /// both together.
        /// </summary>
        [Precision(19, 6)]
        [Column("IWeight1")]
        public decimal? InventoryWeight1 { get; set; }

        [Column("IWght1Unit")]
        public short? InventoryWeight1UnitId { get; set; }
        [ForeignKey(nameof(InventoryWeight1UnitId))]
        public virtual WeightUnitDB? InventoryWeight1Unit { get; set; }

        [Precision(19, 6)]
        [Column("IWeight2")]
        public decimal? InventoryWeight2 { get; set; }

        [Column("IWght2Unit")]
        public short? InventoryWeight2UnitId { get; set; }
        [ForeignKey(nameof(InventoryWeight2UnitId))]
        public virtual WeightUnitDB? InventoryWeight2Unit { get; set; }

        /// <summary>
        /// One-character code column. Here and on the other StringLength(1) properties, only the
        /// length is declared; the letters the column may hold are not listed or checked in this
        /// class.
        /// </summary>
        [Column("PrcrmntMtd")]
        [StringLength(1)]
        public string? ProcurementMethod { get; set; }

        [Column("TreeType")]
        [StringLength(1)]
        public string? TreeType { get; set; }

        [Column("ItemType")]
        [StringLength(1)]
        public string? ItemType { get; set; }

        /// <summary>
        /// DefaultWarehouse is a plain code with no navigation, unlike the per-warehouse rows in
        /// Warehouses at the end of the class.
        /// </summary>
        [Column("DfltWH")]
        [StringLength(8)]
        public string? DefaultWarehouse { get; set; }

        /// <summary>
        /// Despite its name, PreferredVendor is the foreign key behind the BusinessPartner
        /// navigation declared next, mapped to the CardCode column.
        /// </summary>
        [Column("CardCode")]
        [StringLength(15)]
        public string? PreferredVendor { get; set; }
        [ForeignKey(nameof(PreferredVendor))]
        public virtual BusinessPartnerDB? BusinessPartner { get; set; }

        [Column("LeadTime")]
        public int? LeadTime { get; set; }

        [Column("ToleranDay")]
        public int? ToleranceDays { get; set; }

        [Precision(19, 6)]
        [Column("AvgPrice")]
        public decimal? AvgPrice { get; set; }

        [Precision(19, 6)]
        [Column("LastPurPrc")]
        public decimal? LastPurchasePrice { get; set; }

        [Column("LastPurCur")]
        [StringLength(3)]
        public string? LastPurchaseCurrency { get; set; }

        /// <summary>
        /// The property name differs from the LastPurDat column it maps; LINQ queries on
        /// LastMovementDate are translated through this mapping.
        /// </summary>
        [Column("LastPurDat")]
        public DateTime? LastMovementDate { get; set; }

        [Precision(19, 6)]
        [Column("LstEvlPric")]
        public decimal? LastValuatedPrice { get; set; }

        [Column("LstEvlDate")]
        public DateTime? LastValuationDate { get; set; }

        [Precision(19, 6)]
        [Column("SWeight1")]
        public decimal? NetWeight { get; set; }

        [Column("ManBtchNum")]
        [StringLength(1)]
        public string? ManageBatchNumbers { get; set; }

        [Column("ManSerNum")]
        [StringLength(1)]
        public string? ManageSerialNumbers { get; set; }

        /// <summary>
        /// Valid and Frozen are single-character flags stored apart from the date ranges above;
        /// updating one does not touch the other.
        /// </summary>
        [Column("validFor")]
        [StringLength(1)]
        public string? Valid { get; set; }

        [Column("frozenFor")]
        [StringLength(1)]
        public string? Frozen { get; set; }

        [Column("CreateDate")]
        public DateTime? CreateDate { get; set; }

        [Column("UpdateDate")]
        public DateTime? UpdateDate { get; set; }

        [StringLength(200)]
        [Column("PicturName")]
        public string? PictureName { get; set; }

        [StringLength(1)]
        [Column("SellItem")]
        public string? SellItem { get; set; }

        [StringLength(1)]
        [Column("PrchseItem")]
        public string? PurchaseItem { get; set; }

        [StringLength(1)]
        [Column("InvntItem")]
        public string? InventoryItem { get; set; }

        [Column("PlaningSys")]
        [StringLength(1)]
        public string? PlanningSystem { get; set; }

        [Column("IssueMthd")]
        [StringLength(1)]
        public string? IssueMethod { get; set; }

        [Column("Phantom")]
        [StringLength(1)]
        public string? Phantom { get; set; }

        [Precision(19, 6)]
        [Column("MinOrdrQty")]
        public decimal? MinOrderQuantity { get; set; }

        [Precision(19, 6)]
        [Column("OrdrMulti")]
        public decimal? OrderMultiple { get; set; }

        [Precision(19, 6)]
        [Column("ReorderQty")]
        public decimal? ReorderQuantity { get; set; }

        [Column("GLMethod")]
        [StringLength(1)]
        public string? SetGlAccountsBy { get; set; }

        [Column("EvalSystem")]
        [StringLength(1)]
        public string? ValuationMethod { get; set; }

        /// <summary>
        /// One-character flag; like the other flag columns, how it changes stock handling is
        /// decided by code that reads the entity, not here.
        /// </summary>
        [Column("ByWh")]
        [StringLength(1)]
        public string? ManageInventoryByWarehouse { get; set; }

        /// <summary>
        /// CountingUoM is the text column CntUnitMsr, separate from the integer CountingUoMEntry; a
        /// change to one is not reflected in the other.
        /// </summary>
        [Column("CntUnitMsr")]
        [StringLength(200)]
        public string? CountingUoM { get; set; }

        [Precision(19, 6)]
        [Column("NumInCnt")]
        public decimal? ItemsPerCountingUnit { get; set; }

        [Column("BuyUnitMsr")]
        [StringLength(100)]
        public string? PurchaseUoM { get; set; }

        [Precision(19, 6)]
        [Column("NumInBuy")]
        public decimal? PurchaseConversionFactor { get; set; }

        [Column("SalUnitMsr")]
        [StringLength(100)]
        public string? SalesUoM { get; set; }

        [Precision(19, 6)]
        [Column("BLength1")]
        public decimal? PurchaseLength { get; set; }

        [Precision(19, 6)]
        [Column("BWidth1")]
        public decimal? PurchaseWidth { get; set; }

        [Precision(19, 6)]
        [Column("BHeight1")]
        public decimal? PurchaseHeight { get; set; }

        /// <summary>
        /// The first set of purchase dimensions (length, width, height) each has a unit id with a
        /// LengthUnitDB navigation. The second set further down has unit ids but no navigations.
        /// </summary>
        [Column("BLen1Unit")]
        public short? PurchaseLengthUnitId { get; set; }
        [ForeignKey(nameof(PurchaseLengthUnitId))]
        public virtual LengthUnitDB? PurchaseLengthUnit { get; set; }

        [Column("BWdth1Unit")]
        public short? PurchaseWidthUnitId { get; set; }
        [ForeignKey(nameof(PurchaseWidthUnitId))]
        public virtual LengthUnitDB? PurchaseWidthUnit { get; set; }

        [Column("BHght1Unit")]
        public short? PurchaseHeightUnitId { get; set; }
        [ForeignKey(nameof(PurchaseHeightUnitId))]
        public virtual LengthUnitDB? PurchaseHeightUnit { get; set; }

        /// <summary>
        /// Columns prefixed U_ from here on are mapped exactly like the built-in ones; EF does not
        /// treat them differently. ScrapTableCode is the key of the ScrapTable navigation below.
        /// </summary>
        [Column("U_verschn")]
        [StringLength(20)]
        public string? ScrapTableCode { get; set; }
        [ForeignKey(nameof(ScrapTableCode))]
        public virtual ScrapTableDB? ScrapTable { get; set; }

        /// <summary>
        /// Scrap has no Precision attribute, so its column precision comes from the provider
        /// default or other configuration, not the 19,6 used on most decimals here.
        /// </summary>
        [Column("U_aussch")]
        public decimal? Scrap { get; set; }

        [Column("U_beas_ver")]
        [StringLength(20)]
        public string? IVersionCode { get; set; }
        /// <summary>
        /// IVersion is joined on IVersionCode, the U_beas_ver column, through the ForeignKey
        /// attribute.
        /// </summary>
        [ForeignKey(nameof(IVersionCode))]
        public virtual ItemVersionDB? IVersion { get; set; }

        /// <summary>
        /// TypeName forces the column type to ntext. The text is kept as one raw string, and
        /// nothing in this class parses it.
        /// </summary>
        [Column("U_beas_shortvariantd", TypeName = "ntext")]
        public string? ShortVariantDefinitionsRaw { get; set; }

        [Column("U_wst_id")]
        [StringLength(20)]
        public string? RawMaterialCode { get; set; }
        [ForeignKey(nameof(RawMaterialCode))]
        public virtual RawMaterialDB? RawMaterial { get; set; }

        [Column("U_gruppe")]
        [StringLength(20)]
        public string? MaterialGroupCode { get; set; }
        [ForeignKey(nameof(MaterialGroupCode))]
        public virtual MaterialGroupDB? MaterialGroup { get; set; }

        [Column("U_beas_BinGroup")]
        [StringLength(20)]
        public string? WareHouseRuleCode { get; set; }
        [ForeignKey(nameof(WareHouseRuleCode))]
        public virtual WarehouseRuleDB? WareHouseRule { get; set; }

        [Column("U_kalksche")]
        [StringLength(20)]
        public string? CalculationSchemaCode { get; set; }
        [ForeignKey(nameof(CalculationSchemaCode))]
        public virtual CalculationSchemaDB? CalculationSchema { get; set; }

        /// <summary>
        /// LotSize, CalcLotSize and CalcLotSizeProductionUnit map three separate columns; none is
        /// derived from another here.
        /// </summary>
        [Precision(19, 6)]
        [Column("U_losgr")]
        public decimal? LotSize { get; set; }

        [Precision(19, 6)]
        [Column("U_losgr_ka")]
        public decimal? CalcLotSize { get; set; }

        [Precision(19, 6)]
        [Column("U_beas_CalcLotsizeWoUnit")]
        public decimal? CalcLotSizeProductionUnit { get; set; }

        [Column("U_din")]
        [StringLength(50)]
        public string? DinStandard { get; set; }

        [Column("U_znr")]
        [StringLength(50)]
        public string? DrawingNumber { get; set; }

        [Column("U_wbz")]
        public int? BeasLeadTime { get; set; }

        [Column("U_dispo")]
        [StringLength(20)]
        public string? Disposition { get; set; }

        [Column("U_sachb_id")]
        [StringLength(20)]
        public string? ResponsiblePerson { get; set; }

        [Column("U_prccode")]
        [StringLength(20)]
        public string? CostCenter { get; set; }

        /// <summary>
        /// LotSizeProductionUoM is an integer column, while the similarly named
        /// CalcLotSizeProductionUnit above is a decimal quantity.
        /// </summary>
        [Column("U_beas_prlotsizeU")]
        public int? LotSizeProductionUoM { get; set; }

        [Column("U_batchroh")]
        [StringLength(1)]
        public string? BatchSerialDetermination { get; set; }

        [Column("U_beas_prodrelease")]
        [StringLength(1)]
        public string? ProductionRelease { get; set; }

        /// <summary>
        /// One-character flag mapped from U_beas_mps under the name MPS as it stands.
        /// </summary>
        [Column("U_beas_mps")]
        [StringLength(1)]
        public string? MPS { get; set; }

        [Column("U_beasprio")]
        public int? Priority { get; set; }

        [Precision(19, 6)]
        [Column("U_spezgew")]
        public decimal? SpecificGravity { get; set; }

        [Precision(19, 6)]
        [Column("U_brgew")]
        public decimal? GrossWeight { get; set; }

        /// <summary>
        /// CountryOfOrigin (U_uland, up to 20 characters) and CountryOrigin (CountryOrg, up to 3)
        /// are two distinct columns; nothing here copies between them.
        /// </summary>
        [Column("U_uland")]
        [StringLength(20)]
        public string? CountryOfOrigin { get; set; }

        [Column("CountryOrg")]
        [StringLength(3)]
        public string? CountryOrigin { get; set; }

        /// <summary>
        /// ShelfLife, SecondShelfLife and ExpirationDefinitionCode are stored independently; the
        /// relationship declared here links only the code to ExpirationDefinitionDB.
        /// </summary>
        [Precision(19, 6)]
        [Column("U_haltbark")]
        public decimal? ShelfLife { get; set; }

        [Column("U_beas_expiration_def")]
        [StringLength(20)]
        public string? ExpirationDefinitionCode { get; set; }
        [ForeignKey(nameof(ExpirationDefinitionCode))]
        public virtual ExpirationDefinitionDB? ExpirationDefinition { get; set; }

        [Precision(19, 6)]
        [Column("U_haltbar2")]
        public decimal? SecondShelfLife { get; set; }

        [Precision(19, 6)]
        [Column("U_kalk_pr")]
        public decimal? CalculationPrice { get; set; }

        [Column("U_beas_VerControl")]
        public int? VersionControl { get; set; }

        [Column("U_beas_kumulierung")]
        [StringLength(1)]
        public string? Accumulation { get; set; }

        [Column("U_me_verbr")]
        [StringLength(100)]
        public string? ProductionUoM { get; set; }

        [Column("U_me_lager")]
        [StringLength(100)]
        public string? StockUoM { get; set; }

        [Column("U_match")]
        [StringLength(50)]
        public string? MatchCode { get; set; }

        /// <summary>
        /// SA maps the U_sa column, up to 50 characters, with no further rule in this class.
        /// </summary>
        [Column("U_sa")]
        [StringLength(50)]
        public string? SA { get; set; }

        [Column("SuppCatNum")]
        [StringLength(100)]
        public string? SupplierCatalogNumber { get; set; }

        [Column("UgpEntry")]
        public int? UoMGroupEntry { get; set; }

        /// <summary>
        /// QueryGroup1 to QueryGroup10 are ten one-character flag columns, QryGroup1 to QryGroup10,
        /// mapped one by one with identical attributes.
        /// </summary>
        [Column("QryGroup1")]
        [StringLength(1)]
        public string? QueryGroup1 { get; set; }

        [Column("QryGroup2")]
        [StringLength(1)]
        public string? QueryGroup2 { get; set; }

        [Column("QryGroup3")]
        [StringLength(1)]
        public string? QueryGroup3 { get; set; }

        [Column("QryGroup4")]
        [StringLength(1)]
        public string? QueryGroup4 { get; set; }

        [Column("QryGroup5")]
        [StringLength(1)]
        public string? QueryGroup5 { get; set; }

        [Column("QryGroup6")]
        [StringLength(1)]
        public string? QueryGroup6 { get; set; }

        [Column("QryGroup7")]
        [StringLength(1)]
        public string? QueryGroup7 { get; set; }

        [Column("QryGroup8")]
        [StringLength(1)]
        public string? QueryGroup8 { get; set; }

        [Column("QryGroup9")]
        [StringLength(1)]
        public string? QueryGroup9 { get; set; }

        [Column("QryGroup10")]
        [StringLength(1)]
        public string? QueryGroup10 { get; set; }

        [Column("ManOutOnly")]
        [StringLength(1)]
        public string? AutoSerialOnReceipt { get; set; }

        [Column("GLPickMeth")]
        [StringLength(1)]
        public string? AdvancedRuleType { get; set; }

        [Precision(19, 6)]
        [Column("NumInSale")]
        public decimal? SalesConversionFactor { get; set; }

        /// <summary>
        /// PurchaseUoMEntry, SalesUoMEntry and InventoryUoMEntry are integer references with no
        /// navigation properties, unlike CountingUoMEntry above.
        /// </summary>
        [Column("PUoMEntry")]
        public int? PurchaseUoMEntry { get; set; }

        [Column("SUoMEntry")]
        public int? SalesUoMEntry { get; set; }

        [Column("NoDiscount")]
        [StringLength(1)]
        public string? NoDiscountGroups { get; set; }

        [Column("IssuePriBy")]
        public short? IssuePrimarilyBy { get; set; }

        [Column("MngMethod")]
        [StringLength(1)]
        public string? ManagementMethod { get; set; }

        [Column("PriceUnit")]
        public int? PricingUnit { get; set; }

        [Column("IUoMEntry")]
        public int? InventoryUoMEntry { get; set; }

        [Column("TaxCodeAR")]
        [StringLength(8)]
        public string? TaxCodeAR { get; set; }

        /// <summary>
        /// The second purchase dimensions, volume and weights, map columns ending in 2 or named for
        /// volume and weight, separate from the first set above.
        /// </summary>
        [Precision(19, 6)]
        [Column("BHeight2")]
        public decimal? PurchaseHeight2 { get; set; }

        [Precision(19, 6)]
        [Column("Blength2")]
        public decimal? PurchaseLength2 { get; set; }

        [Precision(19, 6)]
        [Column("BWidth2")]
        public decimal? PurchaseWidth2 { get; set; }

        [Precision(19, 6)]
        [Column("BVolume")]
        public decimal? PurchaseVolume { get; set; }

        [Precision(19, 6)]
        [Column("BWeight1")]
        public decimal? PurchaseWeight1 { get; set; }

        [Precision(19, 6)]
        [Column("BWeight2")]
        public decimal? PurchaseWeight2 { get; set; }

        /// <summary>
        /// These unit ids have no ForeignKey navigation, so resolving them to unit rows needs a
        /// separate lookup or join.
        /// </summary>
        [Column("BHght2Unit")]
        public short? PurchaseHeight2UnitId { get; set; }

        [Column("BLen2Unit")]
        public short? PurchaseLength2UnitId { get; set; }

        [Column("BWdth2Unit")]
        public short? PurchaseWidth2UnitId { get; set; }

        [Column("BVolUnit")]
        public short? PurchaseVolumeUnitId { get; set; }

        [Column("BWght1Unit")]
        public short? PurchaseWeight1UnitId { get; set; }

        [Column("BWght2Unit")]
        public short? PurchaseWeight2UnitId { get; set; }

        [Column("PurPackMsr")]
        [StringLength(30)]
        public string? PurchasePackagingUoM { get; set; }

        [Precision(19, 6)]
        [Column("PurPackUn")]
        public decimal? PurchaseQuantityPerPackage { get; set; }

        /// <summary>
        /// The sales dimensions mirror the purchase ones. Their first sales weight is the SWeight1
        /// column, which is mapped above as NetWeight, so SalesWeight1UnitId is its unit.
        /// </summary>
        [Precision(19, 6)]
        [Column("SHeight1")]
        public decimal? SalesHeight1 { get; set; }

        [Precision(19, 6)]
        [Column("SHeight2")]
        public decimal? SalesHeight2 { get; set; }

        [Precision(19, 6)]
        [Column("SLength1")]
        public decimal? SalesLength1 { get; set; }

        [Precision(19, 6)]
        [Column("Slength2")]
        public decimal? SalesLength2 { get; set; }

        [Precision(19, 6)]
        [Column("SWidth1")]
        public decimal? SalesWidth1 { get; set; }

        [Precision(19, 6)]
        [Column("SWidth2")]
        public decimal? SalesWidth2 { get; set; }

        [Precision(19, 6)]
        [Column("SVolume")]
        public decimal? SalesVolume { get; set; }

        [Precision(19, 6)]
        [Column("SWeight2")]
        public decimal? SalesWeight2 { get; set; }

        [Column("SHght1Unit")]
        public short? SalesHeight1UnitId { get; set; }

        [Column("SHght2Unit")]
        public short? SalesHeight2UnitId { get; set; }

        [Column("SLen1Unit")]
        public short? SalesLength1UnitId { get; set; }

        [Column("SLen2Unit")]
        public short? SalesLength2UnitId { get; set; }

        [Column("SWdth1Unit")]
        public short? SalesWidth1UnitId { get; set; }

        [Column("SWdth2Unit")]
        public short? SalesWidth2UnitId { get; set; }

        [Column("SVolUnit")]
        public short? SalesVolumeUnitId { get; set; }

        /// <summary>
        /// SalesWeight1UnitId maps SWght1Unit, the unit column that goes with SWeight1, which
        /// NetWeight holds.
        /// </summary>
        [Column("SWght1Unit")]
        public short? SalesWeight1UnitId { get; set; }

        [Column("SWght2Unit")]
        public short? SalesWeight2UnitId { get; set; }

        [Column("SalPackMsr")]
        [StringLength(30)]
        public string? SalesPackagingUoM { get; set; }

        [Precision(19, 6)]
        [Column("SalPackUn")]
        public decimal? SalesQuantityPerPackage { get; set; }

        /// <summary>
        /// MinLevel and MaxLevel are separate nullable columns; this class does not check that
        /// MinLevel is at most MaxLevel.
        /// </summary>
        [Precision(19, 6)]
        [Column("MinLevel")]
        public decimal? MinLevel { get; set; }

        [Precision(19, 6)]
        [Column("MaxLevel")]
        public decimal? MaxLevel { get; set; }

        /// <summary>
        /// The string "Item" must match the reference property's name on ItemMaterialDB; unlike the
        /// nameof forms below, a rename there is not caught by the compiler.
        /// </summary>
        [InverseProperty("Item")]
        public virtual ICollection<ItemMaterialDB> BillOfMaterials { get; set; } = new HashSet<ItemMaterialDB>();

        /// <summary>
        /// Routing operations are linked through ItemRoutingDB.Item. The collection starts as an
        /// empty HashSet, so a new item enumerates as empty rather than null.
        /// </summary>
        [InverseProperty(nameof(ItemRoutingDB.Item))]
        public virtual ICollection<ItemRoutingDB> Operations { get; set; } = new HashSet<ItemRoutingDB>();

        /// <summary>
        /// Per-warehouse rows are linked through ItemWarehouseDB.Item. As with the two collections
        /// above, the initializer guarantees a non-null collection on any newly constructed entity.
        /// </summary>
        [InverseProperty(nameof(ItemWarehouseDB.Item))]
        public virtual ICollection<ItemWarehouseDB> Warehouses { get; set; } = new HashSet<ItemWarehouseDB>();
    }
}
