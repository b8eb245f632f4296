namespace BeasBusiness.Models.Precalculation;

using System;
using global::System.Collections.Generic;

/// <summary>
/// The open precalculation behind the calculation UI, made of B1 header and position
/// fields. Every null is a value B1 left empty.
/// </summary>
public class PrecalculationDto
{
    /// <summary>Precalculation id (OWOR.DocEntry), the key the UI calculates and saves against.</summary>
    public required int Id { get; set; }

    /// <summary>Number the user sees (OWOR.PrecalcNumber).</summary>
    public int? PrecalcNumber { get; set; }

    /// <summary>Quotation it refers to, 0 for none (OWOR.QuotationNumber).</summary>
    public int? QuotationNumber { get; set; }

    /// <summary>Object key (OWOR.DocEntry).</summary>
    public int? DocEntry { get; set; }

    /// <summary>Document number (OWOR.DocNum).</summary>
    public int? DocNum { get; set; }

    /// <summary>Business partner code (OWOR.CustomerCode).</summary>
    public string? CustomerCode { get; set; }

    /// <summary>Business partner name, joined on OWOR.CustomerCode = OCRD.CardCode.</summary>
    public string? CustomerName { get; set; }

    /// <summary>Required completion date (OWOR.CompletionDate).</summary>
    public DateTime? CompletionDate { get; set; }

    /// <summary>Project code (OWOR.Project).</summary>
    public string? Project { get; set; }

    /// <summary>Task or order number (OWOR.TaskId).</summary>
    public int? TaskId { get; set; }

    /// <summary>Production order, set once the precalculation is released (OWOR.OriginNumber).</summary>
    public string? ProductionOrder { get; set; }

    /// <summary>Description (OWOR.Description).</summary>
    public required string Description
    {
        // Required at construction, but the type allows an empty string; emptiness is only caught
        // by PrecalculationDomain.Validate.
        get; set;
    }

    /// <summary>Item number (OITM.ItemCode).</summary>
    public string? ItemCode { get; set; }

    /// <summary>Item version, empty for none (OWOR.Version).</summary>
    public string? Version { get; set; }

    /// <summary>Specification or breakdown variant A to K, null for none (OWOR.ShortVariant).</summary>
    public string? ShortVariant { get; set; }

    /// <summary>Configuration the version comes from, null without one (OWOR.ConfigurationId).</summary>
    public int? ConfigurationId { get; set; }

    /// <summary>Drawing number (OWOR.DrawingNumber).</summary>
    public string? DrawingNumber { get; set; }

    /// <summary>Work schedule under Production > Master Data, empty for none (OWOR.RoutingId).</summary>
    public string? RoutingId { get; set; }

    /// <summary>Bill-based item number with version, empty for none (OWOR.BOMItemCode).</summary>
    public string? BomItemCode { get; set; }

    /// <summary>Customer's item number, max 50 (OWOR.CustomerItemCode).</summary>
    public string? CustomerItemCode { get; set; }

    /// <summary>Customer's drawing number, max 50 (OWOR.CustomerDrawingNumber).</summary>
    public string? CustomerDrawingNumber { get; set; }

    /// <summary>Free-text information, searchable and printed (OWOR.Info).</summary>
    public string? Info { get; set; }

    /// <summary>Notification information (OWOR.NotificationInfo).</summary>
    public string? NotificationInfo { get; set; }

    /// <summary>Production price 1 to 4 (OWOR.Price).</summary>
    public decimal? Price1 { get; set; }

    /// <summary>
    /// Production price 2 as B1 stored it; null when left empty.
    /// </summary>
    public decimal? Price2 { get; set; }

    /// <summary>
    /// Production price 3 as B1 stored it; null when left empty.
    /// </summary>
    public decimal? Price3 { get; set; }

    /// <summary>
    /// Production price 4 as B1 stored it; null when left empty.
    /// </summary>
    public decimal? Price4 { get; set; }

    /// <summary>Calculation lot size and three further quantity lines (OWOR.Quantity).</summary>
    public decimal? Quantity1 { get; set; }

    /// <summary>
    /// Quantity line 2; null when B1 left it empty.
    /// </summary>
    public decimal? Quantity2 { get; set; }

    /// <summary>
    /// Quantity line 3; null when B1 left it empty.
    /// </summary>
    public decimal? Quantity3 { get; set; }

    /// <summary>
    /// Quantity line 4; null when B1 left it empty.
    /// </summary>
    public decimal? Quantity4 { get; set; }

    /// <summary>Net weight of the finished item (OWOR.NetWeight).</summary>
    public decimal? NetWeight { get; set; }

    /// <summary>Gross weight of the finished item (OWOR.GrossWeight).</summary>
    public decimal? GrossWeight { get; set; }

    /// <summary>Weight unit (OWOR.UoMForWeight).</summary>
    public string? WeightUoM { get; set; }

    /// <summary>Factor from the weight unit to the item weight (OWOR.WeightRatio).</summary>
    public decimal? WeightFactor { get; set; }

    /// <summary>Weight was typed or taken from the item and stays as it is (OWOR.ManualWeight).</summary>
    public bool ManualWeight { get; set; }

    /// <summary>Calculation schema the position block is read with (OWOR.SchemaId).</summary>
    public string? SchemaId { get; set; }

    /// <summary>Material price source (OWOR.MaterialValuation).</summary>
    public string? MaterialValuation { get; set; }

    /// <summary>Second valuation, empty for none (OWOR.MaterialValuation2).</summary>
    public string? MaterialValuation2 { get; set; }

    /// <summary>Special price flag (OWOR.SpecialPrice).</summary>
    public bool SpecialPrice { get; set; }

    /// <summary>Framework-agreement price flag (OWOR.BlanketAgreementPrice).</summary>
    public bool BlanketAgreementPrice { get; set; }

    /// <summary>
    /// Actual-price flag (OWOR.ActualPrice); excludes the automatic recalculation when
    /// it is switched on.
    /// </summary>
    public bool? ActualPrice {
    // Nullable here, while PrecalculationDomain.ActualPrice is a plain bool, so a null has to be
    // mapped to a value when copied across.
    get; set;
}

    /// <summary>
    /// Calculate-automatically flag (OWOR.CalculateAutomatic). Null is not zero: it puts
    /// the switch back under the actual-price inverse.
    /// </summary>
    public bool? CalculateAutomatic {
    // Kept nullable so the null rule of PrecalculationDomain.IsAutomatic can apply; mapping null
    // to false would turn off recalculation for headers without actual price.
    get; set;
}

    /// <summary>
    /// Set when quantity, production price, calculation switch or schema changed after
    /// the last calculation. Computed at load.
    /// </summary>
    public bool NeedsCalculation { get; set; }

    /// <summary>
    /// Per-calculation-schema applicability and display flags. Null when the schema is
    /// unknown.
    /// </summary>
    public PrecalculationSchemaFlagsDto? SchemaFlags { get; set; }

    /// <summary>
    /// The calculation's user-formula titles in the active UI language, falling back
    /// to the primary language.
    /// </summary>
    public List<PrecalculationUserFormulaTitleDto> UserFormulaTitles { get; set; }

    /// <summary>Single-level direction of the explosion (OWOR.SingleLevel).</summary>
    public bool OneLevel { get; set; }

    /// <summary>Unit the prices are quoted in, from B1 UoM management (ITM1).</summary>
    public string? DisplayUnit { get; set; }

    /// <summary>Scrap table the material scrap resolves against (OWOR.WasteTable); null falls to the item default.</summary>
    public string? WasteTable { get; set; }

    /// <summary>Scrap percent (OWOR.ScrapPercentage).</summary>
    public decimal? ScrapPercent { get; set; }

    /// <summary>Scrap for quantity line 1 to 4.</summary>
    public decimal? Waste1 { get; set; }

    /// <summary>
    /// Scrap for quantity line 2.
    /// </summary>
    public decimal? Waste2 { get; set; }

    /// <summary>
    /// Scrap for quantity line 3.
    /// </summary>
    public decimal? Waste3 { get; set; }

    /// <summary>
    /// Scrap for quantity line 4.
    /// </summary>
    public decimal? Waste4 { get; set; }

    /// <summary>Who made the last change (OWOR.ChangedBy).</summary>
    public string? ChangedBy { get; set; }

    /// <summary>When it was last changed (OWOR.ChangeDate).</summary>
    public DateTime? ChangeDate { get; set; }

    /// <summary>Why it was changed (OWOR.ChangeReason).</summary>
    public string? ChangeReason { get; set; }

    /// <summary>User-defined field 1, max 50 characters (OWOR.U_UDF1).</summary>
    public string? Udf1 { get; set; }

    /// <summary>User-defined field 2, max 50 characters (OWOR.U_UDF2).</summary>
    public string? Udf2 { get; set; }

    /// <summary>User-defined field 3, max 50 characters (OWOR.U_UDF3).</summary>
    public string? Udf3 { get; set; }

    /// <summary>User-defined field 4, max 50 characters (OWOR.U_UDF4).</summary>
    public string? Udf4 { get; set; }

    /// <summary>Precalculation costs as of (OWOR.ValuationDate).</summary>
    public DateTime? ValuationDate { get; set; }

    /// <summary>Branch, tenant (OWOR.BPLId and joined OBPL.BPLName).</summary>
    public int? BranchId { get; set; }

    /// <summary>
    /// Branch name joined from OBPL.BPLName for BranchId.
    /// </summary>
    public string? BranchName { get; set; }

    /// <summary>Warehouse the item goes into when receipt is generated (OWOR.WarehouseCode).</summary>
    public string? WarehouseCode { get; set; }

    /// <summary>Cost rate for personnel and machine (OWOR.U_Cost_Rate).</summary>
    public string? CostRate { get; set; }

    /// <summary>Saved display lot size of the standard analyses (OWOR.U_DISP_LOS).</summary>
    public int? DisplayLos { get; set; }

    /// <summary>Saved display factor of the standard analyses, a proportion from 0 to 100 (OWOR.U_DISP_QUANT).</summary>
    public decimal? DisplayQuantity { get; set; }

    /// <summary>Default display lot size of the standard analyses (OWOR.U_DISP_DEF).</summary>
    public int? DefaultDisplayLos { get; set; }

    /// <summary>Default display factor of the standard analyses (OWOR.U_DISP_QUANT_DEF).</summary>
    public decimal? DefaultDisplayQuantity { get; set; }

    /// <summary>Created at, read-only time stamp (OWOR.CreateDate, OWOR.CreateTime).</summary>
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>Created by user code (OWOR.UserSign).</summary>
    public string? CreatedUser { get; set; }

    /// <summary>Modified at, read-only time stamp (OWOR.UpdateDate, OWOR.UpdateTime).</summary>
    public DateTime? ModifiedTimestamp { get; set; }

    /// <summary>Modified by user code (OWOR.UserSign2).</summary>
    public string? ModifiedUser { get; set; }
}
