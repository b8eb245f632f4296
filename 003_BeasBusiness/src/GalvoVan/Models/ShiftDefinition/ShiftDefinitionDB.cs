using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.ShiftDefinition;

/// <summary>
/// Database model for a shift-model header row (BEAS_RGLARBZEIT_HEADER). Each row is one
/// named shift model; the child rows in BEAS_RGLARBZEIT define the working times of the model.
/// </summary>
[PermissionResource("shift-definitions", Category = "Attendance", Module = "Master Data")]
[Table("BEAS_RGLARBZEIT_HEADER")]
[Auditable(name: "ShiftDefinition", Category = "Attendance")]
class ShiftDefinitionDB
{
    /// <summary>
    /// Shift identifier (SCHICHT_ID) — the table's primary key.
    /// </summary>
    [Key]
    [Column("SCHICHT_ID"), StringLength(20)]
    public string? SchichtId { get; set; }

    /// <summary>
    /// Free-text grouping label (GRUPPE).
    /// </summary>
    [Column("GRUPPE"), StringLength(20)]
    public string? Gruppe { get; set; }

    /// <summary>
    /// Display order (SORTIERUNG).
    /// </summary>
    [Column("SORTIERUNG")]
    public int? Sortierung { get; set; }

    /// <summary>
    /// Standard-model ID (STDRGL_ID).
    /// </summary>
    [Column("STDRGL_ID"), StringLength(20)]
    public string? StdRglId { get; set; }

    /// <summary>
    /// Description (BEZ).
    /// </summary>
    [Column("BEZ"), StringLength(100)]
    public string? Bez { get; set; }

    /// <summary>
    /// Shift work start — time part; NULL = no fixed shift start.
    /// </summary>
    [Column("BDE_START")]
    public DateTime? BdeStart { get; set; }

    /// <summary>
    /// Shift work end — time part; NULL = no fixed shift end.
    /// </summary>
    [Column("BDE_ENDE")]
    public DateTime? BdeEnde { get; set; }

    /// <summary>
    /// Booking type (BDE_TYP).
    /// </summary>
    [Column("BDE_TYP")]
    public short? BdeTyp { get; set; }

    /// <summary>
    /// Optional shift-break start — time part.
    /// </summary>
    [Column("MITTAG_VON")]
    public DateTime? MittagVon { get; set; }

    /// <summary>
    /// Optional shift-break end — time part.
    /// </summary>
    [Column("MITTAG_BIS")]
    public DateTime? MittagBis { get; set; }

    /// <summary>
    /// Optional shift-break duration — time part.
    /// </summary>
    [Column("MITTAG_DAUER")]
    public DateTime? MittagDauer { get; set; }

    /// <summary>
    /// Valuation date (BERECHNUNGSDATUM): 0 normal, 1 early shift, 2 night shift.
    /// </summary>
    [Column("BERECHNUNGSDATUM")]
    public int? Berechnungsdatum { get; set; }

    /// <summary>
    /// Night-shift start used as the valuation basis — time part (BERECHNUNGAB).
    /// </summary>
    [Column("BERECHNUNGAB")]
    public DateTime? Berechnungab { get; set; }

    /// <summary>
    /// Splits bookings at midnight (SplittMidnight).
    /// </summary>
    [Column("SplittMidnight"), ZeroOneFlag(0)]
    public int? SplittMidnight { get; set; }

    /// <summary>
    /// Locked flag (Locked).
    /// </summary>
    [Column("Locked"), ZeroOneFlag(0)]
    public int? Locked { get; set; }

    /// <summary>
    /// Display colour (Color).
    /// </summary>
    [Column("Color")]
    public int? Color { get; set; }

    /// <summary>
    /// Shift icon (BITMAP_ID).
    /// </summary>
    [Column("BITMAP_ID"), StringLength(50)]
    public string? BitmapId { get; set; }

    /// <summary>
    /// Creation timestamp (ERFTSTAMP).
    /// </summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>
    /// Created by user (ERFUSER).
    /// </summary>
    [Column("ERFUSER"), StringLength(25)]
    public string? CreatedUser { get; set; }

    /// <summary>
    /// Modification timestamp (ANDTSTAMP).
    /// </summary>
    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    /// <summary>
    /// Modified by user (ANDUSER).
    /// </summary>
    [Column("ANDUSER"), StringLength(25)]
    public string? ModifiedUser { get; set; }
}
