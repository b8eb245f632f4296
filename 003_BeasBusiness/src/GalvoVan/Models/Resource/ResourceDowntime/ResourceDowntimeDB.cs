/*
 * Entity class for one downtime row in BEAS_APLATZ_STILLSTAND. Each row is keyed by a resource
 * code plus an internal number, so numbering starts over per resource. The class is marked
 * auditable under master data. It has no permission resource of its own, since access goes through
 * the resources permission.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Resource.ResourceDowntime;

/// <summary>
/// The composite key comes from the PrimaryKey attribute. The [Key] attributes on the two
/// properties name the same pair.
/// </summary>
[Table("BEAS_APLATZ_STILLSTAND")]
[PrimaryKey(nameof(ResourceCode), nameof(InternalNumber))]
[Auditable("ResourceDowntime", Category = "MasterData")]
[NoPermissionResource("Covered by 'resources'")]
internal class ResourceDowntimeDB
{
    [Key]
    [Column("APLATZ_ID")]
    [StringLength(20)]
    public required string ResourceCode { get; set; }

    /// <summary>
    /// This number is unique only together with ResourceCode. For example, resources A and B can
    /// each have a row with number 1.
    /// </summary>
    [Key]
    [Column("INTNR")]
    public required int InternalNumber { get; set; }

    [Column("RESOURCETYPE")]
    [StringLength(20)]
    public string? ResourceType { get; set; }

    /// <summary>
    /// DateFrom and DateTo are both nullable, and nothing in this class checks that DateFrom comes
    /// before DateTo.
    /// </summary>
    [Column("DATUM_VON")]
    public DateTime? DateFrom { get; set; }

    [Column("DATUM_BIS")]
    public DateTime? DateTo { get; set; }

    /// <summary>
    /// The column name really is lowercase statusId, so the Column attribute has to keep that exact
    /// spelling.
    /// </summary>
    [Column("statusId")]
    public int? StatusId { get; set; }

    [Column("GRUNDID")]
    [StringLength(20)]
    public string? ReasonId { get; set; }

    [Column("GRUNDINFO")]
    [StringLength(255)]
    public string? ReasonInfo { get; set; }

    /// <summary>
    /// The column is spelled DontStoppTimeCounter, but the property drops the extra p. The Column
    /// attribute keeps the mapping, so the property can be renamed without touching the table.
    /// </summary>
    [Column("DontStoppTimeCounter")]
    public int? DontStopTimeCounter { get; set; }

    /// <summary>
    /// The personnel fields come in pairs: an ID with a stored name for the start, then
    /// PersonnelEndId with PersonnelEndName. The names are saved in the row next to the IDs.
    /// </summary>
    [Column("PERS_ID")]
    [StringLength(20)]
    public string? PersonnelId { get; set; }

    [Column("PERS_ID_Name")]
    [StringLength(100)]
    public string? PersonnelName { get; set; }

    [Column("PERS_ID_END")]
    [StringLength(20)]
    public string? PersonnelEndId { get; set; }

    [Column("PERS_ID_END_Name")]
    [StringLength(100)]
    public string? PersonnelEndName { get; set; }

    [Column("BaseType")]
    [StringLength(20)]
    public string? BaseType { get; set; }

    /// <summary>
    /// BaseType, BaseDocumentNumber, BaseLine and BaseLine2 are all optional together, so a
    /// downtime row can exist without any of them.
    /// </summary>
    [Column("BaseDocNum")]
    public int? BaseDocumentNumber { get; set; }

    [Column("BaseLine")]
    public int? BaseLine { get; set; }

    [Column("BASELINE2")]
    public int? BaseLine2 { get; set; }

    /// <summary>
    /// The four UDF columns are free text, each limited to 50 characters.
    /// </summary>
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
    /// The audit stamps share column names with the other resource tables here. User names are
    /// limited to 25 characters.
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
