/*
 * Maps each line of a work-order calculation schema in table BEAS_FTPOS_SCHEMA for Entity
 * Framework Core, with changes audited under the "Production" category. A row is identified by
 * document, position, calculation header, calculation number and sort position. It holds display
 * data, percentage and fixed-value cost settings, accounts, four prices, planned and actual costs
 * and times, journal totals, pre- and post-calculation flags, four user fields and creation and
 * change stamps. WorkOrderCalculationSchemaDto carries a subset of these values.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.WorkOrder.WorkOrderCalculationSchema;

/// <summary>
/// Key order comes from this attribute, not from property order: CalcHeaderId precedes CalcNrId
/// here although the properties are declared the other way round. Key lookups such as Find must
/// pass values in this order, e.g. Find(docEntry, line, headerId, calcNrId, sort).
/// </summary>
[Table("BEAS_FTPOS_SCHEMA")]
[PrimaryKey(nameof(DocEntry), nameof(LineNumber), nameof(CalcHeaderId), nameof(CalcNrId), nameof(SortOrder))]
[Auditable("WorkOrderCalculationSchema", Category = "Production")]
[NoPermissionResource("Covered by 'work-orders'")]
internal class WorkOrderCalculationSchemaDB
{
    [Column("BELNR_ID")]
    public int DocEntry { get; set; }

    [Column("BELPOS_ID")]
    public int LineNumber { get; set; }


    [Column("CALCNR_ID")]
    public int CalcNrId { get; set; }

    [Column("CALC_HEADER_ID")]
    public int CalcHeaderId { get; set; }

    /// <summary>
    /// SortOrder is part of the key, so two lines of one calculation cannot share a sort value. EF
    /// Core will not change a key value on a tracked entity, so reordering means removing and
    /// re-adding rows.
    /// </summary>
    [Column("SORTIERUNG")]
    public int SortOrder { get; set; }

    [Column("BEZEICHNUNG")]
    [StringLength(255)]
    public string? Description { get; set; }

    [Column("BITMAP")]
    [StringLength(150)]
    public string? Bitmap { get; set; }

    [Column("FARBE")]
    public int? ColorValue { get; set; }

    [Column("ART")]
    public short? Type { get; set; }

    [Column("SUMMENPREISTYP")]
    [StringLength(1)]
    public string? SumPriceType { get; set; }

    [Column("PROZENTBEZUG")]
    public int? PercentReference { get; set; }

    [Column("PROZENTBEZUGZUFIX")]
    public int? PercentReferenceToFixed { get; set; }

    [Column("PROZENTZUSKONTO")]
    public int? PercentDiscountSurcharge { get; set; }

    [Column("BEZUG")]
    public short? Reference { get; set; }

    [Column("SUMMENBEREICH")]
    public short? SumRange { get; set; }

    [Column("TIMETYPE_ID_OR_GROUP")]
    [StringLength(20)]
    public string? TimeTypeIdOrGroup { get; set; }

    /// <summary>
    /// GRENZKOSTEN columns hold the marginal-cost percent, value and per-piece figures, and
    /// VOLLKOSTEN columns hold the full-cost ones, each to six decimals.
    /// </summary>
    [Column("GRENZKOSTEN_PZ")] 
    [Precision(19, 6)]
    public decimal? MarginalCostPercent { get; set; }

    [Column("VOLLKOSTEN_PZ")] 
    [Precision(19, 6)]
    public decimal? FullCostPercent { get; set; }

    [Column("GRENZKOSTEN_WERT")] 
    [Precision(19, 6)]
    public decimal? MarginalCostValue { get; set; }

    [Column("VOLLKOSTEN_WERT")] 
    [Precision(19, 6)]
    public decimal? FullCostValue { get; set; }

    [Column("GRENZKOSTEN_STUECK")]
    [Precision(19, 6)]
    public decimal? MarginalCostPerPiece { get; set; }

    [Column("VOLLKOSTEN_STUECK")]
    [Precision(19, 6)]
    public decimal? FullCostPerPiece { get; set; }

    /// <summary>
    /// AccountPlanned is an int while the other account columns are strings of up to 15 characters.
    /// </summary>
    [Column("ACCOUNT_SOLL")]
    public int? AccountPlanned { get; set; }

    [Column("ACCOUNT_GK")]
    [StringLength(15)]
    public string? AccountMarginalCost { get; set; }

    [Column("ACCOUNT_VK")]
    [StringLength(15)]
    public string? AccountFullCost { get; set; }

    [Column("ACCOUNT_F")]
    [StringLength(15)]
    public string? AccountManufacturing { get; set; }

    [Column("ACCOUNT_WIP")]
    [StringLength(15)]
    public string? AccountWip { get; set; }

    [Column("SAVEAS")]
    public int? SaveAs { get; set; }

    [Column("PREIS1")]
    [Precision(19, 6)]
    public decimal? Price1 { get; set; }

    [Column("PREIS2")]
    [Precision(19, 6)]
    public decimal? Price2 { get; set; }

    [Column("PREIS3")]
    [Precision(19, 6)]
    public decimal? Price3 { get; set; }

    [Column("PREIS4")]
    [Precision(19, 6)]
    public decimal? Price4 { get; set; }

    /// <summary>
    /// Actual and planned marginal and full costs, under the same property names the DTO uses.
    /// </summary>
    [Column("GK_IST")]
    [Precision(19, 6)]
    public decimal? ActualMargCosts { get; set; }

    [Column("VK_IST")]
    [Precision(19, 6)]
    public decimal? ActualFullCosts { get; set; }

    [Column("GK_SOLL")]
    [Precision(19, 6)]
    public decimal? PlannedMargCosts { get; set; }

    [Column("VK_SOLL")]
    [Precision(19, 6)]
    public decimal? PlannedFullCosts { get; set; }

    [Column("JOURNALSUM")]
    [Precision(19, 6)]
    public decimal? JournalSum { get; set; }

    [Column("JOURNALSUM_GK")]
    [Precision(19, 6)]
    public decimal? JournalSumMarginal { get; set; }

    /// <summary>
    /// The JOURNALSUM_FIX column is exposed as ActualFix, which matches the DTO's ActualFix
    /// property by name.
    /// </summary>
    [Column("JOURNALSUM_FIX")]
    [Precision(19, 6)]
    public decimal? ActualFix { get; set; }

    [Column("JOURNALSUM_VK")]
    [Precision(19, 6)]
    public decimal? JournalSumFull { get; set; }

    [Column("VISIBLE_TIME")]
    [StringLength(1)]
    public string? VisibleTime { get; set; }

    [Column("ZEIT_SOLL")]
    [Precision(19, 6)]
    public decimal? PlannedTime { get; set; }

    [Column("ZEIT_IST")]
    [Precision(19, 6)]
    public decimal? ActualTime { get; set; }

    /// <summary>
    /// Nullable int flags, so null and 0 are distinct states.
    /// </summary>
    [Column("CALC_PRECALC")]
    public int? CalculateInPrecalculation { get; set; }

    [Column("CALC_POSTCALC")]
    public int? CalculateInPostcalculation { get; set; }

    [Column("SCRIPTID")]
    public int? ScriptId { get; set; }

    [Column("UDF1")]
    [StringLength(50)]
    public string? UDF1 { get; set; }

    [Column("UDF2")]
    [StringLength(50)]
    public string? UDF2 { get; set; }

    [Column("UDF3")]
    [StringLength(50)]
    public string? UDF3 { get; set; }

    [Column("UDF4")]
    [StringLength(50)]
    public string? UDF4 { get; set; }


    /// <summary>
    /// Creation and change stamps with user names of up to 25 characters; this class sets no
    /// defaults for them.
    /// </summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }
}
