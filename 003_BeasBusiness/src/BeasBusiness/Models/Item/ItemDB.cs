/*
 * Maps each row of the OITM table to one item entity for Entity Framework Core, keyed by ItemCode.
 * Most columns are nullable scalars, so a column left empty in the database loads as null rather
 * than failing. Column attributes map readable property names onto the short column names, and
 * MaxLength and Precision attributes set how each value is stored in the model. Reference
 * navigations are tied to their foreign key properties through ForeignKey attributes. Collection
 * navigations are paired with the child entities' Item property through InverseProperty, so each
 * pair forms one relationship rather than two.
 */
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.Item.ItemWarehouse;
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Models.WeightUnit;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Models.Manufacturer;
using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Models.Valuation;
using BeasBusiness.Models.LengthUnit;
using BeasBusiness.Models.Item.ScrapTable;
using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Models.Item.RawMaterial;
using BeasBusiness.Models.Item.MaterialGroup;
using BeasBusiness.Models.Warehouse.WarehouseRule;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Item
{
    /// <summary>
    /// Table binds the class to OITM instead of a table named after the class. PermissionResource
    /// tags the entity as the "items" resource, with category "Master Data" and module "Items".
    /// </summary>
    [Table("OITM")]
    [PrimaryKey(nameof(ItemCode))]
    [PermissionResource("items", Category = "Master Data", Module = "Items")]
    internal class ItemDB
    {
        #region Basic Master

        /// <summary>
        /// Key and the class-level PrimaryKey both name ItemCode, so the key has a single column.
        /// The required modifier forces every object initializer to set it, and StringLength caps
        /// it at 50 characters.
        /// </summary>
        [Key]
        [Column("ItemCode")]
        [StringLength(50)]
        public required string ItemCode { get; set; }

        [StringLength(200)]
        [Column("ItemName")]
        public string? ItemName { get; set; }

        [Column("FrgnName")]
        [StringLength(200)]
        public string? ForeignName { get; set; }

        /// <summary>
        /// Only the raw group code is exposed here, with no navigation, so any join to item groups
        /// has to be written in the query.
        /// </summary>
        [Column("ItmsGrpCod")]
        public short? ItemsGroupCode { get; set; }

        /// <summary>
        /// FirmCode is nullable, so the Manufacturer relationship below is optional and an item
        /// without a manufacturer loads with Manufacturer null.
        /// </summary>
        [Column("FirmCode")]
        public short? FirmCode { get; set; }

        /// <summary>
        /// The ForeignKey string names the CLR property FirmCode, not the column. It only happens
        /// to match the column name here.
        /// </summary>
        [ForeignKey("FirmCode")]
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
        /// The active and inactive date pairs are independent nullable values. Nothing in this
        /// entity requires From to come before To or links them to the Valid and Frozen flags.
        /// </summary>
        [Column("validFrom")]
        public DateTime? ActiveFrom { get; set; }

        [Column("validTo")]
        public DateTime? ActiveTo { get; set; }

        [Column("ValidComm")]
        [StringLength(30)]
        public string? ActiveRemarks { get; set; }

        [Column("frozenFrom")]
        public DateTime? InactiveFrom { get; set; }

        [Column("frozenTo")]
        public DateTime? InactiveTo { get; set; }

        [Column("FrozenComm")]
        [StringLength(30)]
        public string? InactiveRemarks { get; set; }

        /// <summary>
        /// With no StringLength attribute, the model puts no length limit on this text.
        /// </summary>
        [Column("UserText")]
        public string? ItemRemarks { get; set; }

        [Column("CodeBars")]
        [StringLength(254)]
        public string? BarCode { get; set; }

        #endregion

        #region Inventory Quantities

        /// <summary>
        /// Precision(19, 6) allows 19 significant digits, 6 of them after the point. For example,
        /// 1234567890123.123456 fits, but a value with 14 integer digits does not.
        /// </summary>
        [Column("OnHand")]
        [Precision(19, 6)]
        public decimal? OnHand { get; set; }

        /// <summary>
        /// The column name keeps its own spelling, IsCommited, while the property is spelled
        /// IsCommitted. The Column attribute is what links the two, so renaming the property must
        /// leave this string unchanged.
        /// </summary>
        [Column("IsCommited")]
        [Precision(19, 6)]
        public decimal? IsCommitted { get; set; }

        [Column("OnOrder")]
        [Precision(19, 6)]
        public decimal? OnOrder { get; set; }

        #endregion

        #region Unit of Measure

        /// <summary>
        /// This string code, not an entry number, is the foreign key for the InventoryUoM
        /// navigation below.
        /// </summary>
        [Column("InvntryUom")]
        [StringLength(100)]
        public string? InventoryUoMCode { get; set; }

        /// <summary>
        /// The string refers to the property InventoryUoMCode, not its column InvntryUom. Renaming
        /// that property means updating this string as well.
        /// </summary>
        [ForeignKey("InventoryUoMCode")]
        public virtual UnitOfMeasureSapDB? InventoryUoM { get; set; }

        /// <summary>
        /// This integer entry is a second foreign key into the same unit-of-measure entity type,
        /// separate from the string code above.
        /// </summary>
        [Column("INUoMEntry")]
        public int? CountingUoMEntry { get; set; }

        /// <summary>
        /// InventoryUoM and CountingUoMRef both point at UnitOfMeasureSapDB. Each ForeignKey
        /// attribute names a different property, which keeps the two relationships apart.
        /// </summary>
        [ForeignKey("CountingUoMEntry")]
        public virtual UnitOfMeasureSapDB? CountingUoMRef { get; set; }

        #endregion

        #region Weight

        /// <summary>
        /// The two inventory weights each carry their own unit id and navigation. A value is only
        /// meaningful together with its matching unit.
        /// </summary>
        [Column("IWeight1")]
        [Precision(19, 6)]
        public decimal? InventoryWeight1 { get; set; }

        [Column("IWght1Unit")]
        public short? InventoryWeight1UnitId { get; set; }

        /// <summary>
        /// Both weight navigations target WeightUnitDB, and their distinct foreign key properties
        /// keep them as separate relationships.
        /// </summary>
        [ForeignKey("InventoryWeight1UnitId")]
        public virtual WeightUnitDB? InventoryWeight1Unit { get; set; }

        [Column("IWeight2")]
        [Precision(19, 6)]
        public decimal? InventoryWeight2 { get; set; }

        [Column("IWght2Unit")]
        public short? InventoryWeight2UnitId { get; set; }

        [ForeignKey("InventoryWeight2UnitId")]
        public virtual WeightUnitDB? InventoryWeight2Unit { get; set; }

        #endregion

        #region Planning

        /// <summary>
        /// The single-character columns in this class hold one-letter codes, and StringLength(1)
        /// caps them at one character in the model.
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
        /// The default warehouse is stored as a plain code, with no navigation to a warehouse
        /// entity.
        /// </summary>
        [Column("DfltWH")]
        [StringLength(8)]
        public string? DefaultWarehouse { get; set; }

        /// <summary>
        /// The property is called PreferredVendor, but it maps the CardCode column and is the
        /// foreign key of the BusinessPartner navigation below.
        /// </summary>
        [Column("CardCode")]
        [StringLength(15)]
        public string? PreferredVendor { get; set; }

        /// <summary>
        /// This ForeignKey names PreferredVendor, so the business partner is found through the
        /// CardCode column value.
        /// </summary>
        [ForeignKey("PreferredVendor")]
        public virtual BusinessPartnerDB? BusinessPartner { get; set; }

        [Column("LeadTime")]
        public int? LeadTime { get; set; }

        #endregion

        #region Prices

        /// <summary>
        /// The price amounts use the same 19,6 precision as the quantities.
        /// </summary>
        [Column("AvgPrice")]
        [Precision(19, 6)]
        public decimal? AvgPrice { get; set; }

        [Column("LastPurPrc")]
        [Precision(19, 6)]
        public decimal? LastPurchasePrice { get; set; }

        [Column("LastPurCur")]
        [StringLength(3)]
        public string? LastPurchaseCurrency { get; set; }

        /// <summary>
        /// This property maps the LastPurDat column, even though its name speaks of a movement
        /// date.
        /// </summary>
        [Column("LastPurDat")]
        public DateTime? LastMovementDate { get; set; }

        [Column("LstEvlPric")]
        [Precision(19, 6)]
        public decimal? LastValuatedPrice { get; set; }

        [Column("LstEvlDate")]
        public DateTime? LastValuationDate { get; set; }

        #endregion

        #region Manufacturing

        /// <summary>
        /// NetWeight maps SWeight1, while the other sales weight, SWeight2, appears further down as
        /// SalesWeight2.
        /// </summary>
        [Column("SWeight1")]
        [Precision(19, 6)]
        public decimal? NetWeight { get; set; }

        [Column("ManBtchNum")]
        [StringLength(1)]
        public string? ManageBatchNumbers { get; set; }

        [Column("ManSerNum")]
        [StringLength(1)]
        public string? ManageSerialNumbers { get; set; }

        #endregion

        #region Valid / Frozen / Dates

        /// <summary>
        /// Valid and Frozen are one-character flags stored separately from the date ranges in the
        /// basic master section.
        /// </summary>
        [Column("validFor")]
        [StringLength(1)]
        public string? Valid { get; set; }

        [Column("frozenFor")]
        [StringLength(1)]
        public string? Frozen { get; set; }

        /// <summary>
        /// The creation and update dates are plain nullable columns, and no code in this entity
        /// sets them.
        /// </summary>
        [Column("CreateDate")]
        public DateTime? CreateDate { get; set; }

        [Column("UpdateDate")]
        public DateTime? UpdateDate { get; set; }

        [Column("PicturName")]
        [StringLength(200)]
        public string? PictureName { get; set; }

        [Column("SellItem")]
        [StringLength(1)]
        public string? SellItem { get; set; }

        [Column("PrchseItem")]
        [StringLength(1)]
        public string? PurchaseItem { get; set; }

        [Column("InvntItem")]
        [StringLength(1)]
        public string? InventoryItem { get; set; }

        #endregion

        #region Planning Parameters

        /// <summary>
        /// These planning settings are single-character codes or 19,6 decimals, stored exactly as
        /// the database holds them.
        /// </summary>
        [Column("PlaningSys")]
        [StringLength(1)]
        public string? PlanningSystem { get; set; }

        [Column("IssueMthd")]
        [StringLength(1)]
        public string? IssueMethod { get; set; }

        [Column("Phantom")]
        [StringLength(1)]
        public string? Phantom { get; set; }

        /// <summary>
        /// Minimum order, order multiple and reorder quantity are stored side by side. The entity
        /// does not check them against each other.
        /// </summary>
        [Column("MinOrdrQty")]
        [Precision(19, 6)]
        public decimal? MinOrderQuantity { get; set; }

        [Column("OrdrMulti")]
        [Precision(19, 6)]
        public decimal? OrderMultiple { get; set; }

        [Column("ReorderQty")]
        [Precision(19, 6)]
        public decimal? ReorderQuantity { get; set; }

        [Column("GLMethod")]
        [StringLength(1)]
        public string? SetGlAccountsBy { get; set; }

        [Column("EvalSystem")]
        [StringLength(1)]
        public string? ValuationMethod { get; set; }

        [Column("ByWh")]
        [StringLength(1)]
        public string? ManageInventoryByWarehouse { get; set; }

        #endregion

        #region Conversion Units

        /// <summary>
        /// CountingUoM is a free-text unit name, separate from both the CountingUoMEntry foreign
        /// key and the InventoryUoMCode key.
        /// </summary>
        [Column("CntUnitMsr")]
        [StringLength(200)]
        public string? CountingUoM { get; set; }

        [Column("NumInCnt")]
        [Precision(19, 6)]
        public decimal? ItemsPerCountingUnit { get; set; }

        /// <summary>
        /// The purchase and sales units are stored as text, and their conversion factors sit next
        /// to them as decimals.
        /// </summary>
        [Column("BuyUnitMsr")]
        [StringLength(100)]
        public string? PurchaseUoM { get; set; }

        [Column("NumInBuy")]
        [Precision(19, 6)]
        public decimal? PurchaseConversionFactor { get; set; }

        [Column("SalUnitMsr")]
        [StringLength(100)]
        public string? SalesUoM { get; set; }

        #endregion

        #region Purchase Dimensions

        /// <summary>
        /// Each of the first purchase dimensions has a unit id with a LengthUnitDB navigation. The
        /// second set of dimensions further down stores unit ids only.
        /// </summary>
        [Column("BLength1")]
        [Precision(19, 6)]
        public decimal? PurchaseLength { get; set; }

        [Column("BWidth1")]
        [Precision(19, 6)]
        public decimal? PurchaseWidth { get; set; }

        [Column("BHeight1")]
        [Precision(19, 6)]
        public decimal? PurchaseHeight { get; set; }

        /// <summary>
        /// A nullable short unit id makes each length-unit relationship optional.
        /// </summary>
        [Column("BLen1Unit")]
        public short? PurchaseLengthUnitId { get; set; }

        /// <summary>
        /// The three length-unit navigations each name a different id property, so EF Core builds
        /// three separate relationships to LengthUnitDB.
        /// </summary>
        [ForeignKey("PurchaseLengthUnitId")]
        public virtual LengthUnitDB? PurchaseLengthUnit { get; set; }

        [Column("BWdth1Unit")]
        public short? PurchaseWidthUnitId { get; set; }

        [ForeignKey("PurchaseWidthUnitId")]
        public virtual LengthUnitDB? PurchaseWidthUnit { get; set; }

        [Column("BHght1Unit")]
        public short? PurchaseHeightUnitId { get; set; }

        [ForeignKey("PurchaseHeightUnitId")]
        public virtual LengthUnitDB? PurchaseHeightUnit { get; set; }

        #endregion

        #region User Fields

        /// <summary>
        /// Columns prefixed U_ are mapped like any other, and several of them act as foreign keys
        /// to BeasBusiness entities through the navigations that follow them.
        /// </summary>
        [Column("U_verschn")]
        [StringLength(20)]
        public string? ScrapTableCode { get; set; }

        /// <summary>
        /// ScrapTableCode is a string key of up to 20 characters. When it is null, ScrapTable also
        /// loads as null.
        /// </summary>
        [ForeignKey("ScrapTableCode")]
        public virtual ScrapTableDB? ScrapTable { get; set; }

        /// <summary>
        /// Unlike the nearby decimals, Scrap has no Precision attribute, so its store type comes
        /// from the provider default or from other model configuration.
        /// </summary>
        [Column("U_aussch")]
        public decimal? Scrap { get; set; }

        [Column("U_beas_ver")]
        [StringLength(20)]
        public string? IVersionCode { get; set; }

        [ForeignKey("IVersionCode")]
        public virtual ItemVersionDB? IVersion { get; set; }

        /// <summary>
        /// TypeName forces the ntext store type, so this text has no model length limit and is kept
        /// unparsed in the Raw property.
        /// </summary>
        [Column("U_beas_shortvariantd", TypeName = "ntext")]
        public string? ShortVariantDefinitionsRaw { get; set; }

        /// <summary>
        /// The raw material, material group, warehouse rule and calculation schema links all follow
        /// the same pattern: a nullable 20-character code plus an optional navigation keyed on it.
        /// </summary>
        [Column("U_wst_id")]
        [StringLength(20)]
        public string? RawMaterialCode { get; set; }

        [ForeignKey("RawMaterialCode")]
        public virtual RawMaterialDB? RawMaterial { get; set; }

        [Column("U_gruppe")]
        [StringLength(20)]
        public string? MaterialGroupCode { get; set; }

        [ForeignKey("MaterialGroupCode")]
        public virtual MaterialGroupDB? MaterialGroup { get; set; }

        [Column("U_beas_BinGroup")]
        [StringLength(20)]
        public string? WareHouseRuleCode { get; set; }

        [ForeignKey("WareHouseRuleCode")]
        public virtual WarehouseRuleDB? WareHouseRule { get; set; }

        [Column("U_kalksche")]
        [StringLength(20)]
        public string? CalculationSchemaCode { get; set; }

        [ForeignKey("CalculationSchemaCode")]
        public virtual CalculationSchemaDB? CalculationSchema { get; set; }

        /// <summary>
        /// LotSize, CalcLotSize and CalcLotSizeProductionUnit map three distinct columns, each with
        /// 19,6 precision.
        /// </summary>
        [Column("U_losgr")]
        [Precision(19, 6)]
        public decimal? LotSize { get; set; }

        [Column("U_losgr_ka")]
        [Precision(19, 6)]
        public decimal? CalcLotSize { get; set; }

        [Column("U_beas_CalcLotsizeWoUnit")]
        [Precision(19, 6)]
        public decimal? CalcLotSizeProductionUnit { get; set; }

        [Column("U_din")]
        [StringLength(50)]
        public string? DinStandard { get; set; }

        [Column("U_znr")]
        [StringLength(50)]
        public string? DrawingNumber { get; set; }

        /// <summary>
        /// BeasLeadTime maps U_wbz and is stored apart from the standard LeadTime column in the
        /// planning section.
        /// </summary>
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
        /// This lot size is an integer, unlike the decimal lot sizes above.
        /// </summary>
        [Column("U_beas_prlotsizeU")]
        public int? LotSizeProductionUoM { get; set; }

        [Column("U_batchroh")]
        [StringLength(1)]
        public string? BatchSerialDetermination { get; set; }

        [Column("U_beas_prodrelease")]
        [StringLength(1)]
        public string? ProductionRelease { get; set; }

        [Column("U_beas_mps")]
        [StringLength(1)]
        public string? MPS { get; set; }

        [Column("U_beasprio")]
        public int? Priority { get; set; }

        [Column("U_spezgew")]
        [Precision(19, 6)]
        public decimal? SpecificGravity { get; set; }

        [Column("U_brgew")]
        [Precision(19, 6)]
        public decimal? GrossWeight { get; set; }

        /// <summary>
        /// CountryOfOrigin (U_uland, up to 20 characters) and CountryOrigin (CountryOrg, up to 3
        /// characters) are two separate columns. Neither one is filled from the other.
        /// </summary>
        [Column("U_uland")]
        [StringLength(20)]
        public string? CountryOfOrigin { get; set; }

        [Column("CountryOrg")]
        [StringLength(3)]
        public string? CountryOrigin { get; set; }

        [Column("U_haltbark")]
        [Precision(19, 6)]
        public decimal? ShelfLife { get; set; }

        [Column("U_kalk_pr")]
        [Precision(19, 6)]
        public decimal? CalculationPrice { get; set; }

        /// <summary>
        /// VersionControl is an integer column. It is not tied to the IVersion navigation, which
        /// uses IVersionCode.
        /// </summary>
        [Column("U_beas_VerControl")]
        public int? VersionControl { get; set; }

        [Column("U_beas_kumulierung")]
        [StringLength(1)]
        public string? Accumulation { get; set; }

        [Column("U_me_verbr")]
        [StringLength(100)]
        public string? ProductionUoM { get; set; }

        [Column("U_match")]
        [StringLength(50)]
        public string? MatchCode { get; set; }

        [Column("U_sa")]
        [StringLength(50)]
        public string? SA { get; set; }

        #endregion

        /// <summary>
        /// SupplierCatalogNumber sits outside any region but is mapped like the other columns.
        /// </summary>
        [Column("SuppCatNum")]
        [StringLength(100)]
        public string? SupplierCatalogNumber { get; set; }

        #region Flags
        /// <summary>
        /// The UoM group entry and the purchase, sales and inventory UoM entries below are bare
        /// integers, with no navigations.
        /// </summary>
        [Column("UgpEntry")]
        public int? UoMGroupEntry { get; set; }

        /// <summary>
        /// QueryGroup1 through QueryGroup10 are ten parallel one-character flags, each mapped to
        /// its own QryGroup column.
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

        [Column("GLPickMeth")]
        [StringLength(1)]
        public string? AdvancedRuleType { get; set; }

        [Column("ManOutOnly")]
        [StringLength(1)]
        public string? AutoSerialOnReceipt { get; set; }

        /// <summary>
        /// SalesConversionFactor pairs with SalesUoM in the same way that PurchaseConversionFactor
        /// pairs with PurchaseUoM.
        /// </summary>
        [Column("NumInSale")]
        [Precision(19, 6)]
        public decimal? SalesConversionFactor { get; set; }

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
        /// These second purchase dimensions, the volume and the weights are raw values without
        /// navigations. Their units are only the short ids mapped below.
        /// </summary>
        [Column("BHeight2")]
        [Precision(19, 6)]
        public decimal? PurchaseHeight2 { get; set; }

        [Column("Blength2")]
        [Precision(19, 6)]
        public decimal? PurchaseLength2 { get; set; }

        [Column("BWidth2")]
        [Precision(19, 6)]
        public decimal? PurchaseWidth2 { get; set; }

        [Column("BVolume")]
        [Precision(19, 6)]
        public decimal? PurchaseVolume { get; set; }

        [Column("BWeight1")]
        [Precision(19, 6)]
        public decimal? PurchaseWeight1 { get; set; }

        [Column("BWeight2")]
        [Precision(19, 6)]
        public decimal? PurchaseWeight2 { get; set; }

        /// <summary>
        /// Unit ids from here on are plain shorts with no ForeignKey navigation, so resolving them
        /// to units is left to queries.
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

        /// <summary>
        /// The purchase packaging unit is free text, and the quantity per package is a 19,6
        /// decimal.
        /// </summary>
        [Column("PurPackMsr")]
        [StringLength(30)]
        public string? PurchasePackagingUoM { get; set; }

        [Column("PurPackUn")]
        [Precision(19, 6)]
        public decimal? PurchaseQuantityPerPackage { get; set; }

        /// <summary>
        /// The sales dimensions mirror the purchase ones, but none of their unit ids, including
        /// those of the first sales set, has a navigation.
        /// </summary>
        [Column("SHeight1")]
        [Precision(19, 6)]
        public decimal? SalesHeight1 { get; set; }

        [Column("SHeight2")]
        [Precision(19, 6)]
        public decimal? SalesHeight2 { get; set; }

        [Column("SLength1")]
        [Precision(19, 6)]
        public decimal? SalesLength1 { get; set; }

        [Column("Slength2")]
        [Precision(19, 6)]
        public decimal? SalesLength2 { get; set; }

        [Column("SWidth1")]
        [Precision(19, 6)]
        public decimal? SalesWidth1 { get; set; }

        [Column("SWidth2")]
        [Precision(19, 6)]
        public decimal? SalesWidth2 { get; set; }

        [Column("SVolume")]
        [Precision(19, 6)]
        public decimal? SalesVolume { get; set; }

        [Column("SWeight2")]
        [Precision(19, 6)]
        public decimal? SalesWeight2 { get; set; }

        /// <summary>
        /// SalesWeight1UnitId belongs with NetWeight, which maps SWeight1, since there is no
        /// SalesWeight1 property.
        /// </summary>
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

        [Column("SWght1Unit")]
        public short? SalesWeight1UnitId { get; set; }

        [Column("SWght2Unit")]
        public short? SalesWeight2UnitId { get; set; }

        [Column("SalPackMsr")]
        [StringLength(30)]
        public string? SalesPackagingUoM { get; set; }

        [Column("SalPackUn")]
        [Precision(19, 6)]
        public decimal? SalesQuantityPerPackage { get; set; }

        /// <summary>
        /// The minimum and maximum stock levels are stored as given, and the entity does not check
        /// that MinLevel is at most MaxLevel.
        /// </summary>
        [Column("MinLevel")]
        [Precision(19, 6)]
        public decimal? MinLevel { get; set; }

        [Column("MaxLevel")]
        [Precision(19, 6)]
        public decimal? MaxLevel { get; set; }

        #endregion

        #region Navigation Properties

        /// <summary>
        /// The collection starts as an empty HashSet, so a new item never has a null BOM list. EF
        /// Core fills it when the relationship is loaded, and the virtual modifier allows
        /// lazy-loading proxies if the context enables them.
        /// </summary>
        [InverseProperty(nameof(ItemMaterialDB.Item))]
        public virtual ICollection<ItemMaterialDB> BillOfMaterials { get; set; } = new HashSet<ItemMaterialDB>();

        /// <summary>
        /// InverseProperty pairs this collection with ItemRoutingDB.Item, so both sides describe
        /// one relationship instead of EF Core inferring a second one.
        /// </summary>
        [InverseProperty(nameof(ItemRoutingDB.Item))]
        public virtual ICollection<ItemRoutingDB> Operations { get; set; } = new HashSet<ItemRoutingDB>();

        /// <summary>
        /// Warehouse rows link back through ItemWarehouseDB.Item. A HashSet ignores a second Add of
        /// the same instance.
        /// </summary>
        [InverseProperty(nameof(ItemWarehouseDB.Item))]
        public virtual ICollection<ItemWarehouseDB> Warehouses { get; set; } = new HashSet<ItemWarehouseDB>();

        #endregion
    }
}
