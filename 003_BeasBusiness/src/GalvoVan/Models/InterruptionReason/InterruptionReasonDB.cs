/*
 * Maps BEAS_STILLSTANDGRUND rows to an EF Core entity keyed by ReasonId, on the same GRUNDID
 * column name that InterruptionDB uses for its ReasonId. Unlike interruptions, this table is
 * marked Auditable. Several columns are stored as one-character strings or nullable ints but
 * appear as bools in InterruptionReasonDto, so any mapping between the two has to convert in both
 * directions.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.InterruptionReason;

[Table("BEAS_STILLSTANDGRUND")]
[PrimaryKey(nameof(ReasonId))]
[PermissionResource("interruption-reasons", Category = "Production", Module = "Master Data", ReadOnly = true)]
[Auditable("InterruptionReason", Category = "Production")]
internal class InterruptionReasonDB
{
    [Key]
    [Column("GRUNDID")]
    [StringLength(20)]
    public required string ReasonId { get; set; }

    [Column("GRUNDINFO")]
    [StringLength(255)]
    public string? Description { get; set; }

    [Column("AENDERUNGERLAUBT")]
    [StringLength(1)]
    public string? AllowChanges { get; set; }

    [Column("AKTIV")]
    [StringLength(1)]
    public string? Active { get; set; }

    [Column("FilterBaseType")]
    [StringLength(20)]
    public string? FilterBaseType { get; set; }

    [Column("FilterFtTyp")]
    [StringLength(255)]
    public string? FilterProductionType { get; set; }

    /// <summary>
    /// Unlike the other filter columns, FilterResourceId has no StringLength, so EF Core sets no
    /// maximum length for it.
    /// </summary>
    [Column("FilterAplatz_id")]
    public string? FilterResourceId { get; set; }

    [Column("FilterPers_id")]
    [StringLength(255)]
    public string? FilterPersonId { get; set; }

    /// <summary>
    /// DontStopTimeCounter and CreateMaintenance carry ZeroOneFlag(0) and are held as int?, while
    /// the DTO types both as bool.
    /// </summary>
    [Column("DontStoppTimeCounter")]
    [ZeroOneFlag(0)]
    public int? DontStopTimeCounter { get; set; }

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

    [Column("BITMAPNAME")]
    [StringLength(50)]
    public string? BitmapName { get; set; }

    [Column("CreateMaintenance")]
    [ZeroOneFlag(0)]
    public int? CreateMaintenance { get; set; }

    /// <summary>
    /// Color is a plain nullable int and keeps the same type in the DTO.
    /// </summary>
    [Column("Color")]
    public int? Color { get; set; }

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
