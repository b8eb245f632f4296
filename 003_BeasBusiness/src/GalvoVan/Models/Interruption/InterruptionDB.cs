/*
 * Maps BEAS_APLATZ_STILLSTAND rows to an EF Core entity keyed by AplatzId plus IntNr, so IntNr
 * only has to be unique per AplatzId. Both key members are C# required, so any object initializer
 * must set them. PersonName and PersonNameEnd are stored as their own columns beside the ids
 * rather than as navigations. No relationship to InterruptionReasonDB is declared, although
 * ReasonId maps the same GRUNDID column name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Interruption;

[Table("BEAS_APLATZ_STILLSTAND")]
[PrimaryKey(nameof(AplatzId), nameof(IntNr))]
[NotAuditable("Append-only resource downtime events")]
[PermissionResource("interruptions",
    Category = "Production", Module = "Operations", ReadOnly = true,
    Description = "Interruptions API and the MCP interruptions_search tool (no screen; the Resource and Tool Interruptions tabs need resources / tools)")]
internal class InterruptionDB
{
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

    [Column("DATUM_BIS")]
    public DateTime? DateTo { get; set; }

    [Column("statusId")]
    public int? StatusId { get; set; }

    [Column("GRUNDID")]
    [StringLength(20)]
    public string? ReasonId { get; set; }

    [Column("GRUNDINFO")]
    [StringLength(255)]
    public string? ReasonInfo { get; set; }

    /// <summary>
    /// This is a nullable int here and in InterruptionDto. InterruptionReasonDto exposes the column
    /// of the same name on the reason table as a bool.
    /// </summary>
    [Column("DontStoppTimeCounter")]
    public int? DontStopTimeCounter { get; set; }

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

    /// <summary>
    /// ERFTSTAMP/ERFUSER and ANDTSTAMP/ANDUSER map to the Created and Modified property pairs, and
    /// this class fills none of them itself.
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
