/*
 * Maps BEAS_APLATZ_STILLSTAND rows, each identified by AplatzId plus IntNr. A row holds a from/to
 * date range, status, reason, the person ids and names at start and end, optional Base*
 * references, four UDF slots, and created/modified stamps. The type is the read-only
 * "interruptions" permission resource and is excluded from auditing.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Interruption;

[PermissionResource("interruptions", ReadOnly = true, Module = "Operations",
  Category = "Production")]
[Table("BEAS_APLATZ_STILLSTAND")]
[PrimaryKey(nameof(AplatzId), nameof(IntNr))]
[NotAuditable("Append-only resource downtime events")]
internal class InterruptionDB
{
  /// <summary>
  /// Composite key; "required" forces both AplatzId and IntNr to be set when an instance is
  /// created.
  /// </summary>
  [Key]
  [Column("APLATZ_ID")]
  [StringLength(20)]
  public required string AplatzId { get; set; }

  [Key]
  [Column("INTNR")]
  public required int IntNr { get; set; }

  [Column("RESOURCETYPE")]
  [StringLength(20)]
  public string? ResourceType { get; set; }

  [Column("DATUM_VON")]
  public DateTime? DateFrom { get; set; }

  /// <summary>
  /// DateTo is nullable, so an interruption can be stored with no end time.
  /// </summary>
  [Column("DATUM_BIS")]
  public DateTime? DateTo { get; set; }

  [Column("statusId")]
  public int? StatusId { get; set; }

  /// <summary>
  /// Same string type and 20-character limit as InterruptionReasonDB.ReasonId, but no navigation or
  /// foreign key links the two.
  /// </summary>
  [Column("GRUNDID")]
  [StringLength(20)]
  public string? ReasonId { get; set; }

  [Column("GRUNDINFO")]
  [StringLength(255)]
  public string? ReasonInfo { get; set; }

  /// <summary>
  /// The database column is spelled DontStoppTimeCounter, so raw SQL must use that name while LINQ
  /// uses the property.
  /// </summary>
  [Column("DontStoppTimeCounter")]
  public int? DontStopTimeCounter { get; set; }

  /// <summary>
  /// Start and end persons are each stored as an id plus a copied name.
  /// </summary>
  [Column("PERS_ID")]
  [StringLength(20)]
  public string? PersonId { get; set; }

  [Column("PERS_ID_Name")]
  [StringLength(100)]
  public string? PersonName { get; set; }

  [Column("PERS_ID_END")]
  [StringLength(20)]
  public string? PersonIdEnd { get; set; }

  [Column("PERS_ID_END_Name")]
  [StringLength(100)]
  public string? PersonNameEnd { get; set; }

  /// <summary>
  /// BaseType, BaseDocNum, BaseLine and BaseLine2 are all optional and carry no declared relation.
  /// </summary>
  [Column("BaseType")]
  [StringLength(20)]
  public string? BaseType { get; set; }

  [Column("BaseDocNum")]
  public int? BaseDocNum { get; set; }

  [Column("BaseLine")]
  public int? BaseLine { get; set; }

  [Column("BASELINE2")]
  public int? BaseLine2 { get; set; }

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
