using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Precalculation;

/// <summary>
/// Structure lines of a precalculation, table <c>BEAS_PK_POS</c>.
/// <para>
/// This table is NOT audited: its lines belong to the engine, and the position editor writes a
/// line only together with an engine recalculation.
/// </para>
/// </summary>
[Table("BEAS_PK_POS")]
[PrimaryKey(nameof(PrecalculationId), nameof(BuchnrId))]
[NotAuditable("Structure lines belong to the calculation engine; the position editor writes a line only together with an engine recalculation")]
[NoPermissionResource("Covered by 'precalculations'")]
internal class PrecalculationStructureDB
{
    /// <summary>Precalculation this line belongs to (<c>BELNR_ID</c>).</summary>
    [Column("BELNR_ID")]
    public required int PrecalculationId { get; set; }

    /// <summary>Running number of the line within the precalculation (<c>BUCHNR_ID</c>).</summary>
    [Column("BUCHNR_ID")]
    public required int BuchnrId { get; set; }
    /// <summary>Tree level (0 for the root) (<c>S_LEVEL</c>).</summary>
    [Column("S_LEVEL")] public short? Level { get; set; }
    /// <summary>Line type (<c>ART</c>).</summary>
    [Column("ART")] public short? LineType { get; set; }
    /// <summary>Bitmap name (<c>BMPNAME</c>).</summary>
    [Column("BMPNAME")][StringLength(150)] public string? BitmapName { get; set; }
    /// <summary>Tree node open flag (<c>S_OPEN</c>).</summary>
    [Column("S_OPEN")] public short? TreeOpen { get; set; }
    /// <summary>Sibling counter (<c>SIBLINGS</c>).</summary>
    [Column("SIBLINGS")] public short? TreeSiblings { get; set; }
    /// <summary>Child counter (<c>CHILD</c>).</summary>
    [Column("CHILD")] public short? TreeChild { get; set; }
    /// <summary>Total quantity consumed (<c>ST_GES_MENGE_VERBRAUCH</c>).</summary>
    [Column("ST_GES_MENGE_VERBRAUCH")][Precision(27, 12)] public decimal? TotalQuantity { get; set; }
    /// <summary>Unit weight in mg (<c>ST_GEWICHT_UMR</c>).</summary>
    [Column("ST_GEWICHT_UMR")][Precision(19, 6)] public decimal? WeightUnitInMg { get; set; }
    /// <summary>Total purchase price (<c>ST_GESEKPREIS</c>).</summary>
    [Column("ST_GESEKPREIS")][Precision(19, 6)] public decimal? TotalPurchasePrice { get; set; }
    /// <summary>Creation timestamp (<c>ERFTSTAMP</c>).</summary>
    [Column("ERFTSTAMP")] public DateTime? CreatedAt { get; set; }
    /// <summary>Creation user (<c>ERFUSER</c>).</summary>
    [Column("ERFUSER")][StringLength(25)] public string? CreatedUser { get; set; }
    /// <summary>Modification timestamp (<c>ANDTSTAMP</c>).</summary>
    [Column("ANDTSTAMP")] public DateTime? ModifiedAt { get; set; }
    /// <summary>Modification user (<c>ANDUSER</c>).</summary>
    [Column("ANDUSER")][StringLength(25)] public string? ModifiedUser { get; set; }
    /// <summary>Colour (<c>FARBE</c>).</summary>
    [Column("FARBE")] public int? Color { get; set; }
    /// <summary>Position number (<c>POS</c>).</summary>
    [Column("POS")] public int? Position { get; set; }
    /// <summary>Position text (<c>POS_TEXT</c>).</summary>
    [Column("POS_TEXT")][StringLength(20)] public string? PositionText { get; set; }
    /// <summary>Item code (<c>ST_ITEMCODE</c>).</summary>
    [Column("ST_ITEMCODE")][StringLength(50)] public string? ItemCode { get; set; }
    /// <summary>Description (<c>BEZ</c>).</summary>
    [Column("BEZ")] public string? Description { get; set; }
    /// <summary>Information text (<c>INFO</c>).</summary>
    [Column("INFO")] public string? Info { get; set; }
    /// <summary>Match code (<c>ST_MATCHCODE</c>).</summary>
    [Column("ST_MATCHCODE")][StringLength(50)] public string? MatchCode { get; set; }
    /// <summary>Drawing number (<c>ST_ZNR</c>).</summary>
    [Column("ST_ZNR")][StringLength(50)] public string? DrawingNumber { get; set; }
    /// <summary>DIN number (<c>ST_DIN</c>).</summary>
    [Column("ST_DIN")][StringLength(50)] public string? Din { get; set; }
    /// <summary>Material group (<c>ST_GRUPPE</c>).</summary>
    [Column("ST_GRUPPE")][StringLength(20)] public string? MaterialGroup { get; set; }
    /// <summary>Raw material (<c>ST_SWW</c>).</summary>
    [Column("ST_SWW")][StringLength(16)] public string? RawMaterial { get; set; }
    /// <summary>Quantity consumed per unit (<c>ST_MENGE_VERBRAUCH</c>).</summary>
    [Column("ST_MENGE_VERBRAUCH")][Precision(19, 6)] public decimal? Quantity { get; set; }
    /// <summary>Unit of the consumed quantity (<c>ST_ME_VERBRAUCH</c>).</summary>
    [Column("ST_ME_VERBRAUCH")][StringLength(20)] public string? Unit { get; set; }
    /// <summary>Input quantity (<c>INPUT_QTY</c>).</summary>
    [Column("INPUT_QTY")][Precision(19, 6)] public decimal? InputQuantity { get; set; }
    /// <summary>Input unit (<c>INPUT_UNIT</c>).</summary>
    [Column("INPUT_UNIT")][StringLength(20)] public string? InputUnit { get; set; }
    /// <summary>Use factor (<c>AG_NUTZEN</c>).</summary>
    [Column("AG_NUTZEN")][Precision(19, 6)] public decimal? UseFactor { get; set; }
    /// <summary>Operation code (<c>AG_AG_ID</c>).</summary>
    [Column("AG_AG_ID")][StringLength(20)] public string? OperationCode { get; set; }
    /// <summary>Resource code (<c>AG_APLATZ_ID</c>).</summary>
    [Column("AG_APLATZ_ID")][StringLength(20)] public string? ResourceCode { get; set; }
    /// <summary>Cost centre (<c>AG_KSTST_ID</c>).</summary>
    [Column("AG_KSTST_ID")][StringLength(20)] public string? CostCenter { get; set; }
    /// <summary>Setup time (<c>AG_TR2</c>).</summary>
    [Column("AG_TR2")][Precision(19, 6)] public decimal? SetupTime { get; set; }
    /// <summary>Process time (<c>AG_TE</c>).</summary>
    [Column("AG_TE")][Precision(19, 6)] public decimal? ProcessTime { get; set; }
    /// <summary>Total time (<c>AG_TGESAMT</c>).</summary>
    [Column("AG_TGESAMT")][Precision(19, 6)] public decimal? TotalTime { get; set; }
    /// <summary>Full cost per unit (<c>GES_VOLLKOSTEN_STUECK</c>).</summary>
    [Column("GES_VOLLKOSTEN_STUECK")][Precision(19, 6)] public decimal? FullCostPerUnit { get; set; }
    /// <summary>Marginal cost per unit (<c>GES_GRENZKOSTEN_STUECK</c>).</summary>
    [Column("GES_GRENZKOSTEN_STUECK")][Precision(19, 6)] public decimal? MarginalCostPerUnit { get; set; }
    /// <summary>Full cost value (<c>GES_VOLLKOSTEN_WERT</c>).</summary>
    [Column("GES_VOLLKOSTEN_WERT")][Precision(19, 6)] public decimal? FullCostValue { get; set; }
    /// <summary>Material cost (<c>MATKST</c>).</summary>
    [Column("MATKST")][Precision(19, 6)] public decimal? MaterialCost { get; set; }
    /// <summary>Rounding type (<c>ROUND_TYPE</c>).</summary>
    [Column("ROUND_TYPE")] public int? RoundType { get; set; }
    /// <summary>Cost area (<c>GES_BEREICH</c>).</summary>
    [Column("GES_BEREICH")] public int? CostArea { get; set; }
    /// <summary>Schema value (<c>PREIS3</c>).</summary>
    [Column("PREIS3")][Precision(19, 6)] public decimal? SchemaValue { get; set; }
    /// <summary>Schema value marginal (<c>PREIS4</c>).</summary>
    [Column("PREIS4")][Precision(19, 6)] public decimal? SchemaValueMarginal { get; set; }
    /// <summary>Labour and machine cost (<c>FERTKST_VK</c>).</summary>
    [Column("FERTKST_VK")][Precision(19, 6)] public decimal? LaborMachineCost { get; set; }
    /// <summary>Labour and machine cost marginal (<c>FERTKST_GK</c>).</summary>
    [Column("FERTKST_GK")][Precision(19, 6)] public decimal? LaborMachineCostMarginal { get; set; }
    /// <summary>Cost of goods sold (<c>HKVK1</c>).</summary>
    [Column("HKVK1")][Precision(19, 6)] public decimal? CostOfGoodsSold { get; set; }
    /// <summary>Cost of goods sold marginal (<c>HKGK1</c>).</summary>
    [Column("HKGK1")][Precision(19, 6)] public decimal? CostOfGoodsSoldMarginal { get; set; }
    /// <summary>Cost element kind (<c>ST_KE</c>).</summary>
    [Column("ST_KE")][StringLength(1)] public string? CostElementKind { get; set; }
    /// <summary>Purchase price (<c>ST_EKPREIS</c>).</summary>
    [Column("ST_EKPREIS")][Precision(19, 6)] public decimal? PurchasePrice { get; set; }
    /// <summary>Evaluation processing (<c>AG_AUSWERTSBEARBEITUNG</c>).</summary>
    [Column("AG_AUSWERTSBEARBEITUNG")][StringLength(1)] public string? EvaluationProcessing { get; set; }
    /// <summary>Operation marginal cost (<c>AG_GRENZKOSTEN</c>).</summary>
    [Column("AG_GRENZKOSTEN")][Precision(19, 6)] public decimal? OperationMarginalCost { get; set; }
    /// <summary>Operation full cost (<c>AG_VOLLKOSTEN</c>).</summary>
    [Column("AG_VOLLKOSTEN")][Precision(19, 6)] public decimal? OperationFullCost { get; set; }
    /// <summary>Machine unit cost marginal (<c>TRGK</c>).</summary>
    [Column("TRGK")][Precision(19, 6)] public decimal? TrGk { get; set; }
    /// <summary>Labour unit cost marginal (<c>TNGK</c>).</summary>
    [Column("TNGK")][Precision(19, 6)] public decimal? TnGk { get; set; }
    /// <summary>Auxiliary unit cost marginal (<c>THGK</c>).</summary>
    [Column("THGK")][Precision(19, 6)] public decimal? ThGk { get; set; }
    /// <summary>Process unit cost marginal (<c>PGK</c>).</summary>
    [Column("PGK")][Precision(19, 6)] public decimal? PGk { get; set; }
    /// <summary>Machine unit cost full (<c>TRVK</c>).</summary>
    [Column("TRVK")][Precision(19, 6)] public decimal? TrVk { get; set; }
    /// <summary>Labour unit cost full (<c>TNVK</c>).</summary>
    [Column("TNVK")][Precision(19, 6)] public decimal? TnVk { get; set; }
    /// <summary>Auxiliary unit cost full (<c>THVK</c>).</summary>
    [Column("THVK")][Precision(19, 6)] public decimal? ThVk { get; set; }
    /// <summary>Process unit cost full (<c>PVK</c>).</summary>
    [Column("PVK")][Precision(19, 6)] public decimal? PVk { get; set; }
    /// <summary>Total time 1 (<c>TGES1</c>).</summary>
    [Column("TGES1")][Precision(19, 6)] public decimal? Tges1 { get; set; }
    /// <summary>Transport price (<c>FAG_TRANSPORTPRICE</c>).</summary>
    [Column("FAG_TRANSPORTPRICE")][Precision(19, 6)] public decimal? TransportPrice { get; set; }
    /// <summary>Active (<c>AKTIV</c>).</summary>
    [Column("AKTIV")] public short? Active { get; set; }
    /// <summary>Valid from (<c>GUELTIG_VON</c>).</summary>
    [Column("GUELTIG_VON")] public DateTime? ValidFrom { get; set; }
    /// <summary>Valid to (<c>GUELTIG_BIS</c>).</summary>
    [Column("GUELTIG_BIS")] public DateTime? ValidTo { get; set; }
    /// <summary>Version (<c>Version</c>).</summary>
    [Column("Version")][StringLength(20)] public string? Version { get; set; }
    /// <summary>Short-variant active flag (<c>SHORTVARIANT</c>).</summary>
    [Column("SHORTVARIANT")][StringLength(1)] public string? ShortVariant { get; set; }

    /// <summary>Position override (<c>POS_O</c>).</summary>
    [Column("POS_O")] public int? PositionOverride { get; set; }
    /// <summary>Optional flag (<c>ST_OPTION</c>).</summary>
    [Column("ST_OPTION")][StringLength(1)] public string? Optional { get; set; }
    /// <summary>Unit conversion factor (<c>ST_UMR</c>).</summary>
    [Column("ST_UMR")][Precision(27, 12)] public decimal? UnitConversion { get; set; }
    /// <summary>Planning type (<c>ST_DISPO</c>).</summary>
    [Column("ST_DISPO")][StringLength(1)] public string? PlanningType { get; set; }
    /// <summary>Unit in inventory (<c>ST_ME_LAGER</c>).</summary>
    [Column("ST_ME_LAGER")][StringLength(20)] public string? InventoryUnit { get; set; }
    /// <summary>Quantity in inventory unit (<c>ST_MENGE_LAGER</c>).</summary>
    [Column("ST_MENGE_LAGER")][Precision(19, 6)] public decimal? QuantityInventory { get; set; }
    /// <summary>Total quantity in inventory unit (<c>ST_GES_MENGE_LAGER</c>).</summary>
    [Column("ST_GES_MENGE_LAGER")][Precision(27, 12)] public decimal? TotalQuantityInventory { get; set; }
    /// <summary>Quantity per unit (<c>ST_MENGE_JE</c>).</summary>
    [Column("ST_MENGE_JE")][Precision(19, 6)] public decimal? QuantityPer { get; set; }
    /// <summary>Dimension 1 (<c>ST_ABM1</c>).</summary>
    [Column("ST_ABM1")][Precision(19, 6)] public decimal? Dimension1 { get; set; }
    /// <summary>Dimension 2 (<c>ST_ABM2</c>).</summary>
    [Column("ST_ABM2")][Precision(19, 6)] public decimal? Dimension2 { get; set; }
    /// <summary>Dimension 3 (<c>ST_ABM3</c>).</summary>
    [Column("ST_ABM3")][Precision(19, 6)] public decimal? Dimension3 { get; set; }
    /// <summary>Scrap percentage (<c>ST_AUSSCHPROZ</c>).</summary>
    [Column("ST_AUSSCHPROZ")][Precision(19, 6)] public decimal? ScrapFactorPercent { get; set; }
    /// <summary>Density (<c>ST_DICHTE</c>).</summary>
    [Column("ST_DICHTE")][Precision(19, 6)] public decimal? Density { get; set; }
    /// <summary>Form (<c>ST_FORM</c>).</summary>
    [Column("ST_FORM")][StringLength(1)] public string? Form { get; set; }
    /// <summary>Tool (<c>ST_WKZ_ID</c>).</summary>
    [Column("ST_WKZ_ID")][StringLength(20)] public string? ToolId { get; set; }
    /// <summary>BOM information (<c>ST_INFO</c>).</summary>
    [Column("ST_INFO")][StringLength(255)] public string? BomInfo { get; set; }
    /// <summary>Tool time cost per (<c>ST_FIRMCODE</c>).</summary>
    [Column("ST_FIRMCODE")] public int? ToolTimeCostPer { get; set; }
    /// <summary>Alternative flag (<c>ST_SA</c>).</summary>
    [Column("ST_SA")][StringLength(1)] public string? AlternativeFlag { get; set; }
    /// <summary>Total setup time (<c>AG_TR_GES</c>).</summary>
    [Column("AG_TR_GES")][Precision(19, 6)] public decimal? SetupTimeTotal { get; set; }
    /// <summary>Auxiliary time (<c>AG_TH</c>).</summary>
    [Column("AG_TH")][Precision(19, 6)] public decimal? AuxiliaryTime { get; set; }
    /// <summary>Idle time (<c>AG_TN</c>).</summary>
    [Column("AG_TN")][Precision(19, 6)] public decimal? IdleTime { get; set; }
    /// <summary>Count (<c>AG_ANZAHL</c>).</summary>
    [Column("AG_ANZAHL")][Precision(19, 6)] public decimal? Count { get; set; }
    /// <summary>Processing type (<c>AG_BEA</c>).</summary>
    [Column("AG_BEA")][StringLength(20)] public string? ProcessingType { get; set; }
    /// <summary>Operation quantity per (<c>AG_MENGE_JE</c>).</summary>
    [Column("AG_MENGE_JE")][Precision(19, 6)] public decimal? OperationQuantityPer { get; set; }
    /// <summary>Operation time per (<c>AG_MENGE_ZEITJE</c>).</summary>
    [Column("AG_MENGE_ZEITJE")] public int? OperationTimePer { get; set; }
    /// <summary>Wait time (<c>AG_TL</c>).</summary>
    [Column("AG_TL")][Precision(19, 6)] public decimal? WaitTime { get; set; }
    /// <summary>Transition time type (<c>AG_UEBLGRZ</c>).</summary>
    [Column("AG_UEBLGRZ")][Precision(19, 6)] public decimal? TransitionTimeType { get; set; }
    /// <summary>Multi-machine operation (<c>AG_MEHRMASCH_BED</c>).</summary>
    [Column("AG_MEHRMASCH_BED")][Precision(19, 6)] public decimal? MultiMachineOperation { get; set; }
    /// <summary>Lot count (<c>AG_ANZLS</c>).</summary>
    [Column("AG_ANZLS")][Precision(19, 6)] public decimal? LotCount { get; set; }
    /// <summary>Marginal cost surcharge percentage (<c>GES_GRENZKOSTEN_PZ</c>).</summary>
    [Column("GES_GRENZKOSTEN_PZ")][Precision(19, 6)] public decimal? MarginalCostSurchargePercent { get; set; }
    /// <summary>Full cost surcharge percentage (<c>GES_VOLLKOSTEN_PZ</c>).</summary>
    [Column("GES_VOLLKOSTEN_PZ")][Precision(19, 6)] public decimal? FullCostSurchargePercent { get; set; }
    /// <summary>Card code (<c>CardCode</c>).</summary>
    [Column("CardCode")][StringLength(30)] public string? CardCode { get; set; }
    /// <summary>User defined field 1 (<c>UDF_1</c>).</summary>
    [Column("UDF_1")][StringLength(100)] public string? Udf1 { get; set; }
    /// <summary>User defined field 2 (<c>UDF_2</c>).</summary>
    [Column("UDF_2")][StringLength(100)] public string? Udf2 { get; set; }
    /// <summary>Quality control id (<c>QS_ID</c>).</summary>
    [Column("QS_ID")][StringLength(50)] public string? QcId { get; set; }
    /// <summary>User defined field 3 (<c>UDF_3</c>).</summary>
    [Column("UDF_3")][StringLength(100)] public string? Udf3 { get; set; }
    /// <summary>User defined field 4 (<c>UDF_4</c>).</summary>
    [Column("UDF_4")][StringLength(100)] public string? Udf4 { get; set; }
    /// <summary>Scrap (<c>AUSSCHUSS</c>).</summary>
    [Column("AUSSCHUSS")][Precision(19, 6)] public decimal? Scrap { get; set; }
    /// <summary>Multi-machine assignment (<c>MEHRMASCHINENBELEGUNG</c>).</summary>
    [Column("MEHRMASCHINENBELEGUNG")][StringLength(1)] public string? MultiMachineAssignment { get; set; }
    /// <summary>Multi-machine assignment count (<c>MEHRMASCHINENBELEGUNG_ANZ</c>).</summary>
    [Column("MEHRMASCHINENBELEGUNG_ANZ")][Precision(19, 6)] public decimal? MultiMachineAssignmentCount { get; set; }
    /// <summary>External price (<c>FAG_PRICE</c>).</summary>
    [Column("FAG_PRICE")][Precision(19, 6)] public decimal? ExternalPrice { get; set; }
    /// <summary>External price per (<c>FAG_PRICEJE</c>).</summary>
    [Column("FAG_PRICEJE")][Precision(19, 6)] public decimal? ExternalPricePer { get; set; }
    /// <summary>External minimum price (<c>FAG_MINPRICE</c>).</summary>
    [Column("FAG_MINPRICE")][Precision(19, 6)] public decimal? ExternalMinPrice { get; set; }
    /// <summary>Transport price flag (<c>FAG_TRANSPORTPRICEA</c>).</summary>
    [Column("FAG_TRANSPORTPRICEA")] public int? TransportPriceA { get; set; }
    /// <summary>Active formula (<c>AKTIV_FORMEL</c>).</summary>
    [Column("AKTIV_FORMEL")][StringLength(1)] public string? ActiveFormula { get; set; }
    /// <summary>Active value 1 (<c>AKTIV_WERT1</c>).</summary>
    [Column("AKTIV_WERT1")] public int? ActiveValue1 { get; set; }
    /// <summary>External currency (<c>FAG_CURRENCY</c>).</summary>
    [Column("FAG_CURRENCY")][StringLength(6)] public string? ExternalCurrency { get; set; }
    /// <summary>Time type id (<c>TIMETYPE_ID</c>).</summary>
    [Column("TIMETYPE_ID")][StringLength(20)] public string? TimeTypeId { get; set; }
    /// <summary>Short variant definition (<c>SHORTVARIANTDEF</c>).</summary>
    [Column("SHORTVARIANTDEF")][StringLength(26)] public string? ShortVariantDefinition { get; set; }
    /// <summary>Time type marginal percentage (<c>TIMETYPE_GK_PZ</c>).</summary>
    [Column("TIMETYPE_GK_PZ")][Precision(19, 6)] public decimal? TimeTypeMarginalPercent { get; set; }
    /// <summary>Time type full percentage (<c>TIMETYPE_VK_PZ</c>).</summary>
    [Column("TIMETYPE_VK_PZ")][Precision(19, 6)] public decimal? TimeTypeFullPercent { get; set; }
    /// <summary>Time recording (<c>ISEU</c>).</summary>
    [Column("ISEU")][StringLength(1)] public string? TimeRecording { get; set; }
    /// <summary>Rounding decimals (<c>ROUND_DEC</c>).</summary>
    [Column("ROUND_DEC")] public int? RoundDecimals { get; set; }
    /// <summary>Milestone (<c>MILESTONE</c>).</summary>
    [Column("MILESTONE")][StringLength(20)] public string? Milestone { get; set; }
    /// <summary>Cost extended (<c>COSTEXTENTED</c>).</summary>
    [Column("COSTEXTENTED")] public int? CostExtended { get; set; }
    /// <summary>Setup time type id (<c>TRTIMETYPE_ID</c>).</summary>
    [Column("TRTIMETYPE_ID")][StringLength(20)] public string? SetupTimeTypeId { get; set; }
    /// <summary>Setup time type marginal percentage (<c>TRTIMETYPE_GK_PZ</c>).</summary>
    [Column("TRTIMETYPE_GK_PZ")][Precision(19, 6)] public decimal? SetupTimeTypeMarginalPercent { get; set; }
    /// <summary>Setup time type full percentage (<c>TRTIMETYPE_VK_PZ</c>).</summary>
    [Column("TRTIMETYPE_VK_PZ")][Precision(19, 6)] public decimal? SetupTimeTypeFullPercent { get; set; }
    /// <summary>Idle time type id (<c>TNTIMETYPE_ID</c>).</summary>
    [Column("TNTIMETYPE_ID")][StringLength(20)] public string? IdleTimeTypeId { get; set; }
    /// <summary>Idle time type marginal percentage (<c>TNTIMETYPE_GK_PZ</c>).</summary>
    [Column("TNTIMETYPE_GK_PZ")][Precision(19, 6)] public decimal? IdleTimeTypeMarginalPercent { get; set; }
    /// <summary>Idle time type full percentage (<c>TNTIMETYPE_VK_PZ</c>).</summary>
    [Column("TNTIMETYPE_VK_PZ")][Precision(19, 6)] public decimal? IdleTimeTypeFullPercent { get; set; }
    /// <summary>Auxiliary time type id (<c>THTIMETYPE_ID</c>).</summary>
    [Column("THTIMETYPE_ID")][StringLength(20)] public string? AuxiliaryTimeTypeId { get; set; }
    /// <summary>Auxiliary time type marginal percentage (<c>THTIMETYPE_GK_PZ</c>).</summary>
    [Column("THTIMETYPE_GK_PZ")][Precision(19, 6)] public decimal? AuxiliaryTimeTypeMarginalPercent { get; set; }
    /// <summary>Auxiliary time type full percentage (<c>THTIMETYPE_VK_PZ</c>).</summary>
    [Column("THTIMETYPE_VK_PZ")][Precision(19, 6)] public decimal? AuxiliaryTimeTypeFullPercent { get; set; }
    /// <summary>Personnel cost active (<c>PCOSTAKTIV</c>).</summary>
    [Column("PCOSTAKTIV")] public int? PersonnelCostActive { get; set; }
    /// <summary>Personnel time type id (<c>PTIMETYPE_ID</c>).</summary>
    [Column("PTIMETYPE_ID")][StringLength(20)] public string? PersonnelTimeTypeId { get; set; }
    /// <summary>Personnel time type marginal percentage (<c>PTIMETYPE_GK_PZ</c>).</summary>
    [Column("PTIMETYPE_GK_PZ")][Precision(19, 6)] public decimal? PersonnelTimeTypeMarginalPercent { get; set; }
    /// <summary>Personnel time type full percentage (<c>PTIMETYPE_VK_PZ</c>).</summary>
    [Column("PTIMETYPE_VK_PZ")][Precision(19, 6)] public decimal? PersonnelTimeTypeFullPercent { get; set; }
    /// <summary>Flags (<c>Flags</c>).</summary>
    [Column("Flags")][StringLength(100)] public string? Flags { get; set; }
    /// <summary>Type user 1 (<c>TYPUSER1</c>).</summary>
    [Column("TYPUSER1")][StringLength(30)] public string? TypeUser1 { get; set; }
    /// <summary>Type user 2 (<c>TYPUSER2</c>).</summary>
    [Column("TYPUSER2")][StringLength(30)] public string? TypeUser2 { get; set; }
    /// <summary>Input factor (<c>INPUT_FACTOR</c>).</summary>
    [Column("INPUT_FACTOR")][Precision(27, 12)] public decimal? InputFactor { get; set; }
    /// <summary>Operation type (<c>AGTYP</c>).</summary>
    [Column("AGTYP")][StringLength(20)] public string? OperationType { get; set; }
    /// <summary>Warehouse code (<c>WhsCode</c>).</summary>
    [Column("WhsCode")][StringLength(20)] public string? WhsCode { get; set; }
    /// <summary>Scrap percent (<c>ST_ScrapPercent</c>).</summary>
    [Column("ST_ScrapPercent")][Precision(19, 6)] public decimal? ScrapPercent { get; set; }
    /// <summary>Don't book scrap (<c>ST_DontBookScrap</c>).</summary>
    [Column("ST_DontBookScrap")] public int? DontBookScrap { get; set; }
    /// <summary>Item bitmap name (<c>BITMAPNAME</c>).</summary>
    [Column("BITMAPNAME")][StringLength(50)] public string? ItemBitmapName { get; set; }
    /// <summary>Colour id (<c>COLORID</c>).</summary>
    [Column("COLORID")] public int? ColorId { get; set; }
    /// <summary>Allow manual change (<c>ALLOW_MANUAL_CHANGE</c>).</summary>
    [Column("ALLOW_MANUAL_CHANGE")] public int? AllowManualChange { get; set; }
    /// <summary>User defined field 5 (<c>UDF5</c>).</summary>
    [Column("UDF5")][StringLength(100)] public string? Udf5 { get; set; }
    /// <summary>User defined field 6 (<c>UDF6</c>).</summary>
    [Column("UDF6")][StringLength(100)] public string? Udf6 { get; set; }
    /// <summary>User defined field 7 (<c>UDF7</c>).</summary>
    [Column("UDF7")][StringLength(100)] public string? Udf7 { get; set; }
    /// <summary>User defined field 8 (<c>UDF8</c>).</summary>
    [Column("UDF8")][StringLength(100)] public string? Udf8 { get; set; }
    /// <summary>User defined field 9 (<c>UDF9</c>).</summary>
    [Column("UDF9")][StringLength(100)] public string? Udf9 { get; set; }
    /// <summary>User defined field 10 (<c>UDF10</c>).</summary>
    [Column("UDF10")][StringLength(100)] public string? Udf10 { get; set; }
    /// <summary>User defined field 11 (<c>UDF11</c>).</summary>
    [Column("UDF11")][StringLength(100)] public string? Udf11 { get; set; }
    /// <summary>User defined field 12 (<c>UDF12</c>).</summary>
    [Column("UDF12")][StringLength(100)] public string? Udf12 { get; set; }
    /// <summary>User defined field 13 (<c>UDF13</c>).</summary>
    [Column("UDF13")][StringLength(100)] public string? Udf13 { get; set; }
    /// <summary>User defined field 14 (<c>UDF14</c>).</summary>
    [Column("UDF14")][StringLength(100)] public string? Udf14 { get; set; }
    /// <summary>User defined field 15 (<c>UDF15</c>).</summary>
    [Column("UDF15")][StringLength(100)] public string? Udf15 { get; set; }
    /// <summary>Optimized id (<c>OPTIMIZED_ID</c>).</summary>
    [Column("OPTIMIZED_ID")] public int? OptimizedId { get; set; }
    /// <summary>Quantity scrap (<c>MENGENAUSSCHUSS</c>).</summary>
    [Column("MENGENAUSSCHUSS")][Precision(19, 6)] public decimal? QuantityScrap { get; set; }
    /// <summary>Bin code (<c>BINCODE</c>).</summary>
    [Column("BINCODE")][StringLength(228)] public string? BinCode { get; set; }
    /// <summary>Change (<c>AENDERUNG</c>).</summary>
    [Column("AENDERUNG")][StringLength(1)] public string? Change { get; set; }
    /// <summary>Revision (<c>REVISION</c>).</summary>
    [Column("REVISION")] public int? Revision { get; set; }
    /// <summary>Blanket agreement (<c>AgrNo</c>).</summary>
    [Column("AgrNo")] public int? BlanketAgreement { get; set; }
    /// <summary>BOM item code (<c>BomStlItemCode</c>).</summary>
    [Column("BomStlItemCode")][StringLength(60)] public string? BomItemCode { get; set; }
    /// <summary>BOM routing plan (<c>BomRoutingPlan</c>).</summary>
    [Column("BomRoutingPlan")][StringLength(60)] public string? BomRoutingId { get; set; }
    /// <summary>Unit group entry (<c>UgpEntry</c>).</summary>
    [Column("UgpEntry")] public int? UnitGroup { get; set; }
    /// <summary>Scale quantity 1 (<c>MENGE1</c>).</summary>
    [Column("MENGE1")][Precision(19, 6)] public decimal? ScaleQuantity1 { get; set; }
    /// <summary>Scale quantity 2 (<c>MENGE2</c>).</summary>
    [Column("MENGE2")][Precision(19, 6)] public decimal? ScaleQuantity2 { get; set; }
    /// <summary>Scale quantity 3 (<c>MENGE3</c>).</summary>
    [Column("MENGE3")][Precision(19, 6)] public decimal? ScaleQuantity3 { get; set; }
    /// <summary>Scale quantity 4 (<c>MENGE4</c>).</summary>
    [Column("MENGE4")][Precision(19, 6)] public decimal? ScaleQuantity4 { get; set; }
    /// <summary>Scale quantity 5 (<c>MENGE5</c>).</summary>
    [Column("MENGE5")][Precision(19, 6)] public decimal? ScaleQuantity5 { get; set; }
    /// <summary>Scale quantity 6 (<c>MENGE6</c>).</summary>
    [Column("MENGE6")][Precision(19, 6)] public decimal? ScaleQuantity6 { get; set; }
    /// <summary>Scale quantity 7 (<c>MENGE7</c>).</summary>
    [Column("MENGE7")][Precision(19, 6)] public decimal? ScaleQuantity7 { get; set; }
    /// <summary>Scale quantity 8 (<c>MENGE8</c>).</summary>
    [Column("MENGE8")][Precision(19, 6)] public decimal? ScaleQuantity8 { get; set; }
    /// <summary>Scale price 1 (<c>PREIS1</c>).</summary>
    [Column("PREIS1")][Precision(19, 6)] public decimal? ScalePrice1 { get; set; }
    /// <summary>Scale price 2 (<c>PREIS2</c>).</summary>
    [Column("PREIS2")][Precision(19, 6)] public decimal? ScalePrice2 { get; set; }
    /// <summary>Scale price 5 (<c>PREIS5</c>).</summary>
    [Column("PREIS5")][Precision(19, 6)] public decimal? ScalePrice5 { get; set; }
    /// <summary>Scale price 6 (<c>PREIS6</c>).</summary>
    [Column("PREIS6")][Precision(19, 6)] public decimal? ScalePrice6 { get; set; }
    /// <summary>Scale price 7 (<c>PREIS7</c>).</summary>
    [Column("PREIS7")][Precision(19, 6)] public decimal? ScalePrice7 { get; set; }
    /// <summary>Scale price 8 (<c>PREIS8</c>).</summary>
    [Column("PREIS8")][Precision(19, 6)] public decimal? ScalePrice8 { get; set; }
    /// <summary>Scale material cost 1 (<c>MK1</c>).</summary>
    [Column("MK1")][Precision(19, 6)] public decimal? ScaleMaterialCost1 { get; set; }
    /// <summary>Scale material cost 2 (<c>MK2</c>).</summary>
    [Column("MK2")][Precision(19, 6)] public decimal? ScaleMaterialCost2 { get; set; }
    /// <summary>Scale material cost 3 (<c>MK3</c>).</summary>
    [Column("MK3")][Precision(19, 6)] public decimal? ScaleMaterialCost3 { get; set; }
    /// <summary>Scale material cost 4 (<c>MK4</c>).</summary>
    [Column("MK4")][Precision(19, 6)] public decimal? ScaleMaterialCost4 { get; set; }
    /// <summary>Scale time 2 (<c>TGES2</c>).</summary>
    [Column("TGES2")][Precision(19, 6)] public decimal? ScaleTime2 { get; set; }
    /// <summary>Scale time 3 (<c>TGES3</c>).</summary>
    [Column("TGES3")][Precision(19, 6)] public decimal? ScaleTime3 { get; set; }
    /// <summary>Scale time 4 (<c>TGES4</c>).</summary>
    [Column("TGES4")][Precision(19, 6)] public decimal? ScaleTime4 { get; set; }
    /// <summary>Scale production cost marginal 1 (<c>FKGK1</c>).</summary>
    [Column("FKGK1")][Precision(19, 6)] public decimal? ScaleProductionCostMarginal1 { get; set; }
    /// <summary>Scale production cost marginal 2 (<c>FKGK2</c>).</summary>
    [Column("FKGK2")][Precision(19, 6)] public decimal? ScaleProductionCostMarginal2 { get; set; }
    /// <summary>Scale production cost marginal 3 (<c>FKGK3</c>).</summary>
    [Column("FKGK3")][Precision(19, 6)] public decimal? ScaleProductionCostMarginal3 { get; set; }
    /// <summary>Scale production cost marginal 4 (<c>FKGK4</c>).</summary>
    [Column("FKGK4")][Precision(19, 6)] public decimal? ScaleProductionCostMarginal4 { get; set; }
    /// <summary>Scale production cost full 1 (<c>FKVK1</c>).</summary>
    [Column("FKVK1")][Precision(19, 6)] public decimal? ScaleProductionCostFull1 { get; set; }
    /// <summary>Scale production cost full 2 (<c>FKVK2</c>).</summary>
    [Column("FKVK2")][Precision(19, 6)] public decimal? ScaleProductionCostFull2 { get; set; }
    /// <summary>Scale production cost full 3 (<c>FKVK3</c>).</summary>
    [Column("FKVK3")][Precision(19, 6)] public decimal? ScaleProductionCostFull3 { get; set; }
    /// <summary>Scale production cost full 4 (<c>FKVK4</c>).</summary>
    [Column("FKVK4")][Precision(19, 6)] public decimal? ScaleProductionCostFull4 { get; set; }
    /// <summary>Scale manufacturing cost marginal 2 (<c>HKGK2</c>).</summary>
    [Column("HKGK2")][Precision(19, 6)] public decimal? ScaleManufacturingCostMarginal2 { get; set; }
    /// <summary>Scale manufacturing cost marginal 3 (<c>HKGK3</c>).</summary>
    [Column("HKGK3")][Precision(19, 6)] public decimal? ScaleManufacturingCostMarginal3 { get; set; }
    /// <summary>Scale manufacturing cost marginal 4 (<c>HKGK4</c>).</summary>
    [Column("HKGK4")][Precision(19, 6)] public decimal? ScaleManufacturingCostMarginal4 { get; set; }
    /// <summary>Scale manufacturing cost full 2 (<c>HKVK2</c>).</summary>
    [Column("HKVK2")][Precision(19, 6)] public decimal? ScaleManufacturingCostFull2 { get; set; }
    /// <summary>Scale manufacturing cost full 3 (<c>HKVK3</c>).</summary>
    [Column("HKVK3")][Precision(19, 6)] public decimal? ScaleManufacturingCostFull3 { get; set; }
    /// <summary>Scale manufacturing cost full 4 (<c>HKVK4</c>).</summary>
    [Column("HKVK4")][Precision(19, 6)] public decimal? ScaleManufacturingCostFull4 { get; set; }
    /// <summary>Scale calculated sales price marginal 1 (<c>VKGK1</c>).</summary>
    [Column("VKGK1")][Precision(19, 6)] public decimal? ScaleCalcSalesPriceMarginal1 { get; set; }
    /// <summary>Scale calculated sales price marginal 2 (<c>VKGK2</c>).</summary>
    [Column("VKGK2")][Precision(19, 6)] public decimal? ScaleCalcSalesPriceMarginal2 { get; set; }
    /// <summary>Scale calculated sales price marginal 3 (<c>VKGK3</c>).</summary>
    [Column("VKGK3")][Precision(19, 6)] public decimal? ScaleCalcSalesPriceMarginal3 { get; set; }
    /// <summary>Scale calculated sales price marginal 4 (<c>VKGK4</c>).</summary>
    [Column("VKGK4")][Precision(19, 6)] public decimal? ScaleCalcSalesPriceMarginal4 { get; set; }
    /// <summary>Scale calculated sales price full 1 (<c>VKVK1</c>).</summary>
    [Column("VKVK1")][Precision(19, 6)] public decimal? ScaleCalcSalesPriceFull1 { get; set; }
    /// <summary>Scale calculated sales price full 2 (<c>VKVK2</c>).</summary>
    [Column("VKVK2")][Precision(19, 6)] public decimal? ScaleCalcSalesPriceFull2 { get; set; }
    /// <summary>Scale calculated sales price full 3 (<c>VKVK3</c>).</summary>
    [Column("VKVK3")][Precision(19, 6)] public decimal? ScaleCalcSalesPriceFull3 { get; set; }
    /// <summary>Scale calculated sales price full 4 (<c>VKVK4</c>).</summary>
    [Column("VKVK4")][Precision(19, 6)] public decimal? ScaleCalcSalesPriceFull4 { get; set; }
    /// <summary>Scale sales price 1 (<c>VKPREIS1</c>).</summary>
    [Column("VKPREIS1")][Precision(19, 6)] public decimal? ScaleSalesPrice1 { get; set; }
    /// <summary>Scale sales price 2 (<c>VKPREIS2</c>).</summary>
    [Column("VKPREIS2")][Precision(19, 6)] public decimal? ScaleSalesPrice2 { get; set; }
    /// <summary>Scale sales price 3 (<c>VKPREIS3</c>).</summary>
    [Column("VKPREIS3")][Precision(19, 6)] public decimal? ScaleSalesPrice3 { get; set; }
    /// <summary>Scale sales price 4 (<c>VKPREIS4</c>).</summary>
    [Column("VKPREIS4")][Precision(19, 6)] public decimal? ScaleSalesPrice4 { get; set; }
    /// <summary>User formula 1 (<c>USERFORMEL1</c>).</summary>
    [Column("USERFORMEL1")][Precision(19, 6)] public decimal? UserFormula1 { get; set; }
    /// <summary>User formula 2 (<c>USERFORMEL2</c>).</summary>
    [Column("USERFORMEL2")][Precision(19, 6)] public decimal? UserFormula2 { get; set; }
    /// <summary>User formula 3 (<c>USERFORMEL3</c>).</summary>
    [Column("USERFORMEL3")][Precision(19, 6)] public decimal? UserFormula3 { get; set; }
    /// <summary>User formula 4 (<c>USERFORMEL4</c>).</summary>
    [Column("USERFORMEL4")][Precision(19, 6)] public decimal? UserFormula4 { get; set; }
    /// <summary>User formula 5 (<c>USERFORMEL5</c>).</summary>
    [Column("USERFORMEL5")][Precision(19, 6)] public decimal? UserFormula5 { get; set; }
    /// <summary>User formula 6 (<c>USERFORMEL6</c>).</summary>
    [Column("USERFORMEL6")][Precision(19, 6)] public decimal? UserFormula6 { get; set; }
    /// <summary>User formula 7 (<c>USERFORMEL7</c>).</summary>
    [Column("USERFORMEL7")][Precision(19, 6)] public decimal? UserFormula7 { get; set; }
    /// <summary>User formula 8 (<c>USERFORMEL8</c>).</summary>
    [Column("USERFORMEL8")][Precision(19, 6)] public decimal? UserFormula8 { get; set; }
    /// <summary>User formula 9 (<c>USERFORMEL9</c>).</summary>
    [Column("USERFORMEL9")][Precision(19, 6)] public decimal? UserFormula9 { get; set; }
    /// <summary>User formula 10 (<c>USERFORMEL10</c>).</summary>
    [Column("USERFORMEL10")][Precision(19, 6)] public decimal? UserFormula10 { get; set; }
    /// <summary>User formula 11 (<c>USERFORMEL11</c>).</summary>
    [Column("USERFORMEL11")][Precision(19, 6)] public decimal? UserFormula11 { get; set; }
    /// <summary>User formula 12 (<c>USERFORMEL12</c>).</summary>
    [Column("USERFORMEL12")][Precision(19, 6)] public decimal? UserFormula12 { get; set; }
    /// <summary>User formula 13 (<c>USERFORMEL13</c>).</summary>
    [Column("USERFORMEL13")][Precision(19, 6)] public decimal? UserFormula13 { get; set; }
    /// <summary>User formula 14 (<c>USERFORMEL14</c>).</summary>
    [Column("USERFORMEL14")][Precision(19, 6)] public decimal? UserFormula14 { get; set; }
    /// <summary>User formula 15 (<c>USERFORMEL15</c>).</summary>
    [Column("USERFORMEL15")][Precision(19, 6)] public decimal? UserFormula15 { get; set; }
    /// <summary>User formula 16 (<c>USERFORMEL16</c>).</summary>
    [Column("USERFORMEL16")][Precision(19, 6)] public decimal? UserFormula16 { get; set; }
    /// <summary>User formula 17 (<c>USERFORMEL17</c>).</summary>
    [Column("USERFORMEL17")][Precision(19, 6)] public decimal? UserFormula17 { get; set; }
    /// <summary>User formula 18 (<c>USERFORMEL18</c>).</summary>
    [Column("USERFORMEL18")][Precision(19, 6)] public decimal? UserFormula18 { get; set; }
    /// <summary>User formula 19 (<c>USERFORMEL19</c>).</summary>
    [Column("USERFORMEL19")][Precision(19, 6)] public decimal? UserFormula19 { get; set; }
    /// <summary>User formula 20 (<c>USERFORMEL20</c>).</summary>
    [Column("USERFORMEL20")][Precision(19, 6)] public decimal? UserFormula20 { get; set; }
    /// <summary>User formula 21 (<c>USERFORMEL21</c>).</summary>
    [Column("USERFORMEL21")][Precision(19, 6)] public decimal? UserFormula21 { get; set; }
    /// <summary>User formula 22 (<c>USERFORMEL22</c>).</summary>
    [Column("USERFORMEL22")][Precision(19, 6)] public decimal? UserFormula22 { get; set; }
    /// <summary>User formula 23 (<c>USERFORMEL23</c>).</summary>
    [Column("USERFORMEL23")][Precision(19, 6)] public decimal? UserFormula23 { get; set; }
    /// <summary>User formula 24 (<c>USERFORMEL24</c>).</summary>
    [Column("USERFORMEL24")][Precision(19, 6)] public decimal? UserFormula24 { get; set; }
    /// <summary>User formula 25 (<c>USERFORMEL25</c>).</summary>
    [Column("USERFORMEL25")][Precision(19, 6)] public decimal? UserFormula25 { get; set; }
    /// <summary>Country of origin (<c>ULAND</c>).</summary>
    [Column("ULAND")][StringLength(3)] public string? CountryOfOrigin { get; set; }
    /// <summary>Production lot size (<c>LOSGR</c>).</summary>
    [Column("LOSGR")][Precision(19, 6)] public decimal? ProductionLotSize { get; set; }
    /// <summary>Net weight (<c>ST_GEWICHT</c>).</summary>
    [Column("ST_GEWICHT")][Precision(19, 6)] public decimal? NetWeight { get; set; }
    /// <summary>Gross weight (<c>ST_GEWICHTBR</c>).</summary>
    [Column("ST_GEWICHTBR")][Precision(19, 6)] public decimal? GrossWeight { get; set; }
    /// <summary>Weight unit (<c>ST_GEWICHT_ME</c>).</summary>
    [Column("ST_GEWICHT_ME")][StringLength(2)] public string? WeightUnit { get; set; }
    /// <summary>Order multiple (<c>OrdrMulti</c>).</summary>
    [Column("OrdrMulti")] public int? OrderMultiple { get; set; }
    /// <summary>Process description, memo (<c>ST_VERFAHRENSBESCHREIBUNG</c>).</summary>
    [Column("ST_VERFAHRENSBESCHREIBUNG")] public string? ProcessDescription { get; set; }
    /// <summary>Description text, memo (<c>ST_TEXT_D</c>).</summary>
    [Column("ST_TEXT_D")] public string? DescriptionText { get; set; }
    /// <summary>Foreign language text, memo (<c>ST_TEXT_ENG</c>).</summary>
    [Column("ST_TEXT_ENG")] public string? ForeignLanguageText { get; set; }
    /// <summary>Marginal cost value (<c>GES_GRENZKOSTEN_WERT</c>).</summary>
    [Column("GES_GRENZKOSTEN_WERT")][Precision(19, 6)] public decimal? MarginalCostValue { get; set; }
    /// <summary>Type user 3 (<c>TYPUSER3</c>).</summary>
    [Column("TYPUSER3")][StringLength(30)] public string? TypeUser3 { get; set; }
    /// <summary>Type user 4 (<c>TYPUSER4</c>).</summary>
    [Column("TYPUSER4")][StringLength(30)] public string? TypeUser4 { get; set; }
    /// <summary>Type user 5 (<c>TYPUSER5</c>).</summary>
    [Column("TYPUSER5")][StringLength(30)] public string? TypeUser5 { get; set; }
    /// <summary>Type user 6 (<c>TYPUSER6</c>).</summary>
    [Column("TYPUSER6")][StringLength(30)] public string? TypeUser6 { get; set; }
    /// <summary>Active value 2 (<c>AKTIV_WERT2</c>).</summary>
    [Column("AKTIV_WERT2")] public int? ActiveValue2 { get; set; }
    /// <summary>Performance rate (<c>ZEITGRAD</c>).</summary>
    [Column("ZEITGRAD")][Precision(19, 6)] public decimal? PerformanceRate { get; set; }

    /// <summary>Creates a shallow field copy of this line.</summary>
    internal PrecalculationStructureDB Copy() => (PrecalculationStructureDB)MemberwiseClone();
}
