/*
 * Maps table BEAS_PK_POS through EF Core, one row per node of a precalculation structure,
 * identified by the pair PrecalculationId and BuchnrId. The attributes mark it read-only reference
 * data: it is not audited and has no permission resource of its own. No navigation properties link
 * the rows, so any hierarchy has to be rebuilt from the Level and Position values by whoever reads
 * them. Every quantity, time and cost column is declared as decimal with Precision(19, 6). Most
 * other columns are short strings with explicit length limits that mirror the table.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Precalculation;

/// <summary>
/// Because the key is composite, BuchnrId alone does not identify a row; lookups and joins need
/// both parts.
/// </summary>
[Table("BEAS_PK_POS")]
[PrimaryKey(nameof(PrecalculationId), nameof(BuchnrId))]
[NotAuditable("Read-only precalculation structure tree; desktop-computed, not written by this service")]
[NoPermissionResource("Covered by 'precalculations'")]

internal class PrecalculationStructureDB
{
    /// <summary>
    /// Both key parts are required members, so every initializer must set them, even though the
    /// service never inserts rows.
    /// </summary>
    [Column("BELNR_ID")]
    public required int PrecalculationId { get; set; }

    [Column("BUCHNR_ID")]
    public required int BuchnrId { get; set; }

    /// <summary>
    /// Level and LineType are stored as short here and widened to int in
    /// PrecalculationStructureDto, which loses no values.
    /// </summary>
    [Column("S_LEVEL")]
    public short? Level { get; set; }

    [Column("ART")]
    public short? LineType { get; set; }

    [Column("BMPNAME")]
    [StringLength(150)]
    public string? BitmapName { get; set; }

    [Column("FARBE")]
    public int? Color { get; set; }

    [Column("POS")]
    public int? Position { get; set; }

    [Column("POS_TEXT")]
    [StringLength(20)]
    public string? PositionText { get; set; }

    [Column("ST_ITEMCODE")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    /// <summary>
    /// Description and Info carry no StringLength, so no length limit is declared for them, unlike
    /// the neighbouring text columns.
    /// </summary>
    [Column("BEZ")]
    public string? Description { get; set; }

    [Column("INFO")]
    public string? Info { get; set; }

    [Column("ST_MATCHCODE")]
    [StringLength(50)]
    public string? MatchCode { get; set; }

    [Column("ST_ZNR")]
    [StringLength(50)]
    public string? DrawingNumber { get; set; }

    [Column("ST_DIN")]
    [StringLength(50)]
    public string? Din { get; set; }

    [Column("ST_GRUPPE")]
    [StringLength(20)]
    public string? MaterialGroup { get; set; }

    [Column("ST_SWW")]
    [StringLength(16)]
    public string? RawMaterial { get; set; }

    /// <summary>
    /// Precision(19, 6) allows thirteen digits before the point and six after it; for example,
    /// 1234.5 is held as 1234.500000.
    /// </summary>
    [Column("ST_MENGE_VERBRAUCH")]
    [Precision(19, 6)]
    public decimal? Quantity { get; set; }

    [Column("ST_ME_VERBRAUCH")]
    [StringLength(20)]
    public string? Unit { get; set; }

    [Column("INPUT_QTY")]
    [Precision(19, 6)]
    public decimal? InputQuantity { get; set; }

    [Column("INPUT_UNIT")]
    [StringLength(20)]
    public string? InputUnit { get; set; }

    [Column("AG_NUTZEN")]
    [Precision(19, 6)]
    public decimal? UseFactor { get; set; }

    [Column("AG_AG_ID")]
    [StringLength(20)]
    public string? OperationCode { get; set; }

    [Column("AG_APLATZ_ID")]
    [StringLength(20)]
    public string? ResourceCode { get; set; }

    [Column("AG_KSTST_ID")]
    [StringLength(20)]
    public string? CostCenter { get; set; }

    [Column("AG_TR2")]
    [Precision(19, 6)]
    public decimal? SetupTime { get; set; }

    [Column("AG_TE")]
    [Precision(19, 6)]
    public decimal? ProcessTime { get; set; }

    [Column("AG_TGESAMT")]
    [Precision(19, 6)]
    public decimal? TotalTime { get; set; }

    [Column("GES_VOLLKOSTEN_STUECK")]
    [Precision(19, 6)]
    public decimal? FullCostPerUnit { get; set; }

    [Column("GES_GRENZKOSTEN_STUECK")]
    [Precision(19, 6)]
    public decimal? MarginalCostPerUnit { get; set; }

    [Column("GES_VOLLKOSTEN_WERT")]
    [Precision(19, 6)]
    public decimal? FullCostValue { get; set; }

    [Column("MATKST")]
    [Precision(19, 6)]
    public decimal? MaterialCost { get; set; }

    /// <summary>
    /// RoundType and CostArea are plain integers whose codes are passed on unchanged.
    /// </summary>
    [Column("ROUND_TYPE")]
    public int? RoundType { get; set; }

    [Column("GES_BEREICH")]
    public int? CostArea { get; set; }

    [Column("PREIS3")]
    [Precision(19, 6)]
    public decimal? SchemaValue { get; set; }

    [Column("PREIS4")]
    [Precision(19, 6)]
    public decimal? SchemaValueMarginal { get; set; }

    [Column("FERTKST_VK")]
    [Precision(19, 6)]
    public decimal? LaborMachineCost { get; set; }

    [Column("FERTKST_GK")]
    [Precision(19, 6)]
    public decimal? LaborMachineCostMarginal { get; set; }

    [Column("HKVK1")]
    [Precision(19, 6)]
    public decimal? CostOfGoodsSold { get; set; }

    [Column("HKGK1")]
    [Precision(19, 6)]
    public decimal? CostOfGoodsSoldMarginal { get; set; }

    [Column("ST_KE")]
    [StringLength(1)]
    public string? CostElementKind { get; set; }

    [Column("ST_EKPREIS")]
    [Precision(19, 6)]
    public decimal? PurchasePrice { get; set; }

    [Column("AG_AUSWERTSBEARBEITUNG")]
    [StringLength(1)]
    public string? EvaluationProcessing { get; set; }

    [Column("AG_GRENZKOSTEN")]
    [Precision(19, 6)]
    public decimal? OperationMarginalCost { get; set; }

    [Column("AG_VOLLKOSTEN")]
    [Precision(19, 6)]
    public decimal? OperationFullCost { get; set; }

    /// <summary>
    /// These nine columns keep their short table names as property names and map one-to-one to the
    /// same names in the DTO.
    /// </summary>
    [Column("TRGK")]
    [Precision(19, 6)]
    public decimal? TrGk { get; set; }

    [Column("TNGK")]
    [Precision(19, 6)]
    public decimal? TnGk { get; set; }

    [Column("THGK")]
    [Precision(19, 6)]
    public decimal? ThGk { get; set; }

    [Column("PGK")]
    [Precision(19, 6)]
    public decimal? PGk { get; set; }

    [Column("TRVK")]
    [Precision(19, 6)]
    public decimal? TrVk { get; set; }

    [Column("TNVK")]
    [Precision(19, 6)]
    public decimal? TnVk { get; set; }

    [Column("THVK")]
    [Precision(19, 6)]
    public decimal? ThVk { get; set; }

    [Column("PVK")]
    [Precision(19, 6)]
    public decimal? PVk { get; set; }

    [Column("TGES1")]
    [Precision(19, 6)]
    public decimal? Tges1 { get; set; }

    [Column("FAG_TRANSPORTPRICE")]
    [Precision(19, 6)]
    public decimal? TransportPrice { get; set; }

    /// <summary>
    /// Active is a nullable short in the table but a non-nullable bool in the DTO, so any
    /// conversion must choose which values, including null, count as true.
    /// </summary>
    [Column("AKTIV")]
    public short? Active { get; set; }

    [Column("GUELTIG_VON")]
    public DateTime? ValidFrom { get; set; }

    [Column("GUELTIG_BIS")]
    public DateTime? ValidTo { get; set; }

    /// <summary>
    /// Version is an ordinary 20-character text column, not a concurrency token; no attribute marks
    /// it as one.
    /// </summary>
    [Column("Version")]
    [StringLength(20)]
    public string? Version { get; set; }

    [Column("SHORTVARIANT")]
    [StringLength(1)]
    public string? ShortVariant { get; set; }
}
