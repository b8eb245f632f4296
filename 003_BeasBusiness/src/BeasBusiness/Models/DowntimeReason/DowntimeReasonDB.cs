/*
 * Maps one row of the BEAS_STILLSTANDGRUND table to an internal EF Core entity, so downtime
 * reasons are read and written through this class with its column names and size limits. The
 * StringLength values act as validation and schema metadata. The DowntimeReasonDto type has
 * matching properties for use outside the assembly.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.DowntimeReason;

[Table("BEAS_STILLSTANDGRUND")]
[PrimaryKey(nameof(ReasonId))]
internal class DowntimeReasonDB
{
    #region Base Fields
    /// <summary>
    /// The key is declared twice, by [Key] here and by [PrimaryKey] on the class, and both name
    /// this single column. The required modifier means no instance can be created without a reason
    /// id.
    /// </summary>
    [Key]
    [Column("GRUNDID")]
    [StringLength(20)]
    public required string ReasonId { get; set; }

    [Column("GRUNDINFO")]
    [StringLength(255)]
    public string? Description { get; set; }

    /// <summary>
    /// AllowChanges and Active are one-character strings, not booleans, so any check has to compare
    /// against the stored character and handle null.
    /// </summary>
    [Column("AENDERUNGERLAUBT")]
    [StringLength(1)]
    public string? AllowChanges { get; set; }

    [Column("AKTIV")]
    [StringLength(1)]
    public string? Active { get; set; }

    [Column("FilterBaseType")]
    [StringLength(20)]
    public string? FilterBaseType { get; set; }

    [Column("FilterFtTyp")]    // Filterung nach Art der Ressource
    [StringLength(255)]
    public string? FilterProductionType { get; set; }

    /// <summary>
    /// Unlike the other filter columns this one has no StringLength, so no length check applies to
    /// it.
    /// </summary>
    [Column("FilterAplatz_id")]
    public string? FilterResourceId { get; set; }

    [Column("FilterPers_id")]
    [StringLength(255)]
    public string? FilterPersonId { get; set; }

    /// <summary>
    /// The Column attribute binds this property to a column spelled differently. Renaming the
    /// property keeps the mapping, but editing the attribute changes it.
    /// </summary>
    [Column("DontStoppTimeCounter")]
    public int? DontStopTimeCounter { get; set; }

    [Column("UDF1")]
    [StringLength(50)]
    public string? Udf1 { get; set; }

    [Column("UDF2")]
    [StringLength(50)]
    public string? Udf2 { get; set; }

    [Column("UDF3")]
    [StringLength(50)]
    public string? Udf3 { get; set; }

    [Column("UDF4")]
    [StringLength(50)]
    public string? Udf4 { get; set; }

    [Column("BITMAPNAME")]
    [StringLength(50)]
    public string? BitmapName { get; set; }

    [Column("CreateMaintenance")]  // Mapping für die Aktivität
    public int? CreateMaintenance { get; set; }

    [Column("Color")]
    public int? Color { get; set; }


    #endregion

    #region Timestamps und UserData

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

    #endregion
}
