/*
 * Holds everything the post-calculation engine reads for one run. This covers read-only lists of
 * positions, BOM lines, operations, parallel resources, tools, time receipts, stock movements and
 * purchases, plus lookup maps for tool usage, surcharges, cost rates, schemas, time-type groups
 * and setup values. The row classes are plain data carriers tied together by PositionId and
 * LineNumber, and the same pair keys ToolUsage. Almost every member is required and init-only, so
 * the whole set must be supplied when the object is created. ScriptHost, Translate and a few row
 * values (cost per minute, Active, Price, Total, ProfitCenter, Marginal, Full) can be assigned
 * after loading.
 */
using BeasBusiness.Others.Scripting;
using BeasBusiness.Models.PostCalculation;
using BeasBusiness.Others.Exceptions;
using Microsoft.EntityFrameworkCore;
using Sap.Data.Hana;

namespace BeasBusiness.Others.PostCalculation.Engine;


#pragma warning disable CA1819

/// <summary>
/// The required members make an object initializer that leaves out any loaded collection fail to
/// compile. Only ScriptSql, ScriptSetup, ScriptHost, Translate and the three trailing scalars are
/// optional.
/// </summary>
internal sealed class GalsalorData
{
    /// <summary>
    /// Required like the lists, so every instance states the date it was built for.
    /// </summary>
    public required DateTime DocumentDate { get; init; }
    /// <summary>
    /// Consumers get read-only views. Rows in the other lists point to their position through
    /// PositionId and carry their own LineNumber.
    /// </summary>
    public required IReadOnlyList<GalsalorPosition> Positions { get; init; }
    public required IReadOnlyList<GalsalorBomLine> BomLines { get; init; }
    public required IReadOnlyList<GalsalorOperation> Operations { get; init; }
    public required IReadOnlyList<GalsalorParallelResource> ParallelResources { get; init; }
    public required IReadOnlyList<GalsalorTool> Tools { get; init; }
    public required IReadOnlyList<GalsalorTimeReceipt> TimeReceipts { get; init; }
    // tool draw-off per route operation, quantity and time
    public required IReadOnlyDictionary<(int PositionId, int LineNumber), (decimal Quantity, decimal Time)> ToolUsage { get; init; }
    // route operations with recorded time receipts
    public required IReadOnlySet<int> LinesWithTimeReceipts { get; init; }
    // resource rows for which purchase orders exist
    public required IReadOnlySet<int> LinesWithPurchaseOrders { get; init; }
    /// <summary>
    /// Stock movement rows. Their Price, Total and ProfitCenter stay settable after loading.
    /// </summary>
    public required IReadOnlyList<GalsalorMovement> Movements { get; init; }
    /// <summary>
    /// Purchase document rows, each with a required Type and Name.
    /// </summary>
    public required IReadOnlyList<GalsalorPurchase> Purchases { get; init; }
    /// <summary>
    /// Service purchase rows, which have a non-nullable price and no quantity or type.
    /// </summary>
    public required IReadOnlyList<GalsalorServicePurchase> ServicePurchases { get; init; }
    // material surcharge schema lines per position
    public required IReadOnlyDictionary<int, IReadOnlyList<GalsalorSchemaLine>> PositionSchemas { get; init; }
    // material surcharge schema templates by schema id
    public required IReadOnlyDictionary<string, IReadOnlyList<GalsalorSchemaLine>> SchemaTemplates { get; init; }
    // group surcharges, keyed work centre (only when 1.x uses them for cost centre determination), group name, surcharge type
    public required IReadOnlyDictionary<(string? WorkCenter, string Group, int Type), GalsalorGroupSurcharge> GroupSurcharges { get; init; }
    // cost rates per work centre or (GWG) group, marginal and full, both possibly missing
    public required IReadOnlyDictionary<string, (decimal? Marginal, decimal? Full)> CostRates { get; init; }
    // BS 1.9.1.1 Sc-004b: the OPRC.U_SCRIPTS of every operation's work centre; a null value marks a work centre without scripts (BeasOPRC.U_SCRIPTS IS NULL), which
    // must not run the script activities even on the document date
    public required IReadOnlyDictionary<int, string?> SchemaScripts { get; init; }
    // BS 1.9.1.1 Sc-004b: the scripting host and the HANA translation of the two scripting queries (ODS select and CRS select); set by GalsalorEngine.Run
    public BeasScriptHost ScriptHost { get; set; } = new(null, null, null);
    /// <summary>
    /// Init-only and not required. When the initializer leaves it out, it holds null despite its
    /// non-nullable type.
    /// </summary>
    public IBeasScriptSql ScriptSql { get; init; } = null!;
    // BS 1.9.1.1 Sc-004b: scripting accessibility and query values, set by GalsalorEngine.Run from the script homes of the user (1-000-095)
    public IReadOnlyDictionary<string, string> ScriptSetup { get; init; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    // backend message translation for strings produced during the run (scripts, MGET messages); set by GalsalorEngine.Run
    public Func<string, string> Translate { get; set; } = null!;
    // BeasOOTY.INVENTTYPE = N, per time type 'Group' setting of COGS_ACCOUNT and DMM_ACCOUNT
    public required IReadOnlyDictionary<string, string> TimeTypeGroups { get; init; }
    // relevant setup keys, values
    public required IReadOnlyDictionary<string, string> Setup { get; init; }
    /// <summary>
    /// Has no initializer, so the property is false when creation does not set it. The trailing
    /// note names the stored setting's default, not this property's.
    /// </summary>
    public bool ContinuousInventory { get; init; }   // BeasOCTG.CONTINUOUS, default true
    public bool DirectRate { get; init; }            // OCRN.DiffDirectPriceQuote
    /// <summary>
    /// Zero when creation does not set it.
    /// </summary>
    public int PriceDecimals { get; init; }          // OADM.PriceDec - case 76
    // the M5E database's page message with the given MESSAGE_ID, or the 1.x fallback when the entry is missing
    public string Mget(string name, string fallback) => Setup.TryGetValue(name, out string? value) && value != null ? value : fallback;
}

/// <summary>
/// One production-order position. Every value except LineNumber is nullable, so an absent database
/// value stays null rather than becoming zero.
/// </summary>
internal sealed class GalsalorPosition
{
    public int LineNumber { get; init; }
    public string? ItemCode { get; init; }
    public string? ItemName { get; init; }
    public string? DrawingNumber { get; init; }
    // BEAS_FTPOS.U_beas_ladetext: the operation's own position text (1.x fiPretext)
    public string? AdditionalText { get; init; }
    public string? Closed { get; init; }
    public decimal? Quantity { get; init; }
    public decimal? ScrapQuantity { get; init; }
    public decimal? UnitFactor { get; init; }
    public decimal? Delivered { get; init; }
    public decimal? ManualComplete { get; init; }
    public decimal? QuantityConsumption { get; init; }
    public decimal? SalesPrice { get; init; }
    public decimal? PrecalculationPrice { get; init; }
    public string? SchemaId { get; init; }
    public string? Group { get; init; }
    public int? Level { get; init; }
    public int? ParentLine { get; init; }
    public int? ParentBomLine { get; init; }
    public string? ItemProfitCenter { get; init; }
    public string? ItemStockUnit { get; init; }
    // BeasOITM.U_schema: the item's number selecting the overhead or item surcharge percentages set per maintenance area (PROJECT, PROFIT_CENTRE, ADDRESS, SIDE or
    // ITEM_CODE)
    public string? ItemSchema { get; init; }
    // OITM.ItmsGrpCod: all BeasOITM activities filter on item groups
    public string? ItemGroup { get; init; }
}

/// <summary>
/// A component row of a position, linked through PositionId. ColorId is the only non-nullable line
/// copy and is 0 when not set.
/// </summary>
internal sealed class GalsalorBomLine
{
    public int LineNumber { get; init; }
    public int PositionId { get; init; }
    public string? ItemCode { get; init; }
    public decimal? MaterialCost { get; init; }
    public decimal? FullSurcharge { get; init; }
    public decimal? MarginalSurcharge { get; init; }
    public int? SubassemblyLine { get; init; }
    public string? RoundType { get; init; }
    public string? RoundDecimals { get; init; }
    // component warehouse; null, not '', marks the unfilled column like 1.x - DBNull (no parent operation ties the component, so no final cost)
    public string? WhsCode { get; init; }
    // IGE1.OcrCode2, then OITM.PriceSource, both filled by BEAS_GGRESOLVE - line copies
    public string? ItemProfitCenter { get; init; }
    // BEAS_FTSTUECK.U_beas_nad_tx - line copy
    public string? PositionText { get; init; }
    // BEAS_FTSTUECK.UNIT_MSR - line copy
    public string? StockUnit { get; init; }
    // BEAS_FTSTUECK.U_beas_bitmap, .COLOR_ID, .MENGE, .ABGKZ, .U_beas_artikeltxt, .U_beas_einkaufsartikel - line copies
    public string? Bitmap { get; init; }
    public int ColorId { get; init; }
    public decimal? StockQuantity { get; init; }
    public string? Closed { get; init; }
    public string? Description { get; init; }
    public string? ProcurementMethod { get; init; }
    public decimal? AveragePrice { get; init; }
    public string? DrawingNumber { get; init; }
}

/// <summary>
/// One route operation. Times, rates and external prices are non-nullable decimals, so absent
/// values arrive as 0. Each of the five time kinds (main, setup, wait, secondary, personnel) has
/// its own time-type id plus a marginal and a full percentage.
/// </summary>
internal sealed class GalsalorOperation
{
    public int LineNumber { get; init; }
    public int PositionId { get; init; }
    public string? Description { get; init; }
    public string? Bde { get; init; }
    public decimal ProductionTime { get; init; }
    public decimal WaitTime { get; init; }
    public decimal SecondaryTime { get; init; }
    public decimal SetupTime { get; init; }
    public decimal QuantityPer { get; init; }
    public decimal QuantityTimePer { get; init; }
    public decimal Yield { get; init; }
    public decimal Count { get; init; }
    public decimal ScrapFactor { get; init; }
    public decimal FullCostPerMinute { get; init; }
    public decimal MarginalCostPerMinute { get; init; }
    public decimal SetupMarginal { get; init; }
    public decimal SetupFull { get; init; }
    public decimal SecondaryMarginal { get; init; }
    public decimal SecondaryFull { get; init; }
    public decimal WaitMarginal { get; init; }
    public decimal WaitFull { get; init; }
    public decimal PersonnelMarginal { get; init; }
    public decimal PersonnelFull { get; init; }
    /// <summary>
    /// Time-type ids start as empty strings, not null, in this class.
    /// </summary>
    public string TimeTypeId { get; init; } = "";
    public decimal TimeTypeMarginalPercent { get; init; }
    public decimal TimeTypeFullPercent { get; init; }
    public string SetupTimeTypeId { get; init; } = "";
    public decimal SetupTimeTypeMarginalPercent { get; init; }
    public decimal SetupTimeTypeFullPercent { get; init; }
    public string WaitTimeTypeId { get; init; } = "";
    public decimal WaitTimeTypeMarginalPercent { get; init; }
    public decimal WaitTimeTypeFullPercent { get; init; }
    public string SecondaryTimeTypeId { get; init; } = "";
    public decimal SecondaryTimeTypeMarginalPercent { get; init; }
    public decimal SecondaryTimeTypeFullPercent { get; init; }
    public string PersonnelTimeTypeId { get; init; } = "";
    public decimal PersonnelTimeTypeMarginalPercent { get; init; }
    public decimal PersonnelTimeTypeFullPercent { get; init; }
    // BEAS_FTARBG.CalcExt: 1 cost extension, 2 full rate, null = without hours
    public int CostExtended { get; init; }
    public string? Flags { get; init; }
    public int PersonnelCostActive { get; init; }
    public string? External { get; init; }
    public decimal? Efficiency { get; init; }
    public string? CostCenter { get; init; }
    // holds BeasOSCH.Factor * BeasOSCH.KZ
    public decimal ReceiptFactor { get; init; }
    public string? OperationId { get; init; }
    public string? ResourceId { get; init; }
    public decimal ExternalPrice { get; init; }
    public decimal ExternalPricePer { get; init; }
    public decimal ExternalMinimumPrice { get; init; }
    public decimal ExternalTransportPrice { get; init; }
    public decimal ExternalTransportPer { get; init; }
    public string ExternalCurrency { get; init; } = "";
    public string ExternalItemCode { get; init; } = "";
    public DateTime CreateDate { get; init; }
    /// <summary>
    /// Nullable but initialised to empty, so it is null only when creation sets it to null.
    /// </summary>
    public string? CardCode { get; init; } = "";
    // BEAS_FTARBG.U_beas_bitmap
    public string? Bitmap { get; init; }
    // BEAS_FTARBG.QBEOTON_ID
    public int? Color { get; init; }
    // BEAS_FTARBG.U_beas_nad_tx - line copy
    public string? PositionText { get; init; }
}

/// <summary>
/// A further resource on an operation, keyed by PositionId, LineNumber and ResourcePositionId.
/// Active and both cost-per-minute values are settable after loading, while all other values are
/// fixed.
/// </summary>
internal sealed class GalsalorParallelResource
{
    public int LineNumber { get; init; }
    public int PositionId { get; init; }
    public decimal? Efficiency { get; init; }
    public string? External { get; init; }
    public decimal? MarginalCostPerMinute { get; set; }
    public decimal? FullCostPerMinute { get; set; }
    public int ResourcePositionId { get; init; }
    public string? ResourceId { get; init; }
    public decimal? SetupTime { get; init; }
    public decimal? ProductionTime { get; init; }
    public decimal? QuantityPer { get; init; }
    public decimal? QuantityTimePer { get; init; }
    public string? TimeTypeId { get; init; }
    public decimal? TimeTypeMarginalPercent { get; init; }
    public decimal? TimeTypeFullPercent { get; init; }
    public decimal? Yield { get; init; }
    public decimal? Count { get; init; }
    public decimal? Share { get; init; }
    public string? CostCenter { get; init; }
    // BeasOSEQ.U_beas_weia_aktiv - when off 1.x re-reads the values from the time receipts
    public int Active { get; set; }
    // BeasOSEQ.U_beas_ignored - when on 1.x switches off recalculation from the standard values
    public int IgnoreOwnResourcePrice { get; init; }
}

/// <summary>
/// A tool on an operation. It has separate time types with marginal and full percentages for its
/// cost part and its maintenance part, and every value is nullable.
/// </summary>
internal sealed class GalsalorTool
{
    public int LineNumber { get; init; }
    public int PositionId { get; init; }
    public string? ToolId { get; init; }
    public decimal? QuantityPer { get; init; }
    public int ToolPositionId { get; init; }
    public string? Description { get; init; }
    public decimal? CostPer { get; init; }
    public decimal? OperatingLife { get; init; }
    // cost per operation
    public decimal? Cost { get; init; }
    public string? CostTimeTypeId { get; init; }
    public decimal? CostTimeTypeMarginalPercent { get; init; }
    public decimal? CostTimeTypeFullPercent { get; init; }
    public decimal? MaintenancePer { get; init; }
    public decimal? MaintenanceCost { get; init; }
    public string? MaintenanceTimeTypeId { get; init; }
    public decimal? OperatingTime { get; init; }
    public decimal? TimeCostMarginal { get; init; }
    public decimal? TimeCostPer { get; init; }
    public decimal? TimeCostFull { get; init; }
    public decimal? MaintenanceTimeTypeMarginalPercent { get; init; }
    public decimal? MaintenanceTimeTypeFullPercent { get; init; }
}

/// <summary>
/// One recorded time entry. Marginal and Full are the only settable values. External starts as "N"
/// and both time-type ids start empty. Start and End are always present, while the recorded times
/// may be null.
/// </summary>
internal sealed class GalsalorTimeReceipt
{
    public int LineNumber { get; init; }
    public int PositionId { get; init; }
    public int ResourcePositionId { get; init; }
    public string? PersonnelName { get; init; }
    public string? PersonnelId { get; init; }
    public string? ResourceId { get; init; }
    public decimal? Marginal { get; set; }
    public decimal? Full { get; set; }
    public decimal AdditionalMarginal { get; init; }
    public decimal AdditionalFull { get; init; }
    public decimal AdditionalPersonnelMarginal { get; init; }
    public decimal AdditionalPersonnelFull { get; init; }
    public string TimeTypeId { get; init; } = "";
    public decimal PersonnelMarginal { get; init; }
    public decimal PersonnelFull { get; init; }
    public string PersonnelTimeTypeId { get; init; } = "";
    public string External { get; init; } = "N";
    public decimal ExternalCost { get; init; }
    public DateTime Start { get; init; }
    public DateTime End { get; init; }
    public DateTime? RecordedStart { get; init; }
    public DateTime? RecordedEnd { get; init; }
    public decimal? Minutes { get; init; }
    public string? CostCenter { get; init; }
    public decimal? QuantityGood { get; init; }
}

/// <summary>
/// One stock movement row. WhsCode uses a null-forgiving empty initializer, and Type must be
/// supplied.
/// </summary>
internal sealed class GalsalorMovement
{
    public int LineNumber { get; init; }
    public int PositionId { get; init; }
    public int TransType { get; init; }
    public string? EvalSystem { get; init; }
    public int LineNum { get; init; }
    // warehouse for report grouping - BEAS_WAERT.BBE_whscod, else 'ALL'
    public string WhsCode { get; init; } = null!;
    // row type for report grouping - 'G' goods issue, 'N' goods receipt, 'S' serial or batch, 'A' additionally blank
    public required string Type { get; init; }
    public int DocEntry { get; init; }
    public decimal? Price { get; set; }
    public decimal? Quantity { get; init; }
    public decimal? Total { get; set; }
    public string? ItemCode { get; init; }
    public string? Description { get; init; }
    public string? ProfitCenter { get; set; }
}

/// <summary>
/// Type and Name are required, while the other values, including price and quantity, may be null.
/// </summary>
internal sealed class GalsalorPurchase
{
    public int LineNumber { get; init; }
    public int PositionId { get; init; }
    public required string Type { get; init; }
    public decimal? Quantity { get; init; }
    public required string Name { get; init; }
    public int DocNum { get; init; }
    public string? CardCode { get; init; }
    public string? CardName { get; init; }
    public DateTime? DocDate { get; init; }
    public decimal? Price { get; init; }
}

/// <summary>
/// Unlike a purchase row, Price is never null and there is no quantity, type or name.
/// </summary>
internal sealed class GalsalorServicePurchase
{
    public int LineNumber { get; init; }
    public int PositionId { get; init; }
    public int DocNum { get; init; }
    public string? CardCode { get; init; }
    public string? CardName { get; init; }
    public DateTime? DocDate { get; init; }
    public decimal Price { get; init; }
}
