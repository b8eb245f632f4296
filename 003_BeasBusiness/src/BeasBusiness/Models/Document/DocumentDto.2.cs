/*
 * Maps BEAS_DOKUMENT rows to an internal, audited entity keyed by type, identifier and number, and
 * defines the public API shape carrying the same fields plus upload and availability flags. The
 * string lengths on DocumentDto match the entity's columns, so annotation validation rejects
 * values the table could not hold.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;

namespace BeasBusiness.Models.Document;
using BeasBusiness.Models.Permission;


[Table("BEAS_DOKUMENT")]
[PrimaryKey(nameof(Type), nameof(Identifier), nameof(Number))]
[Auditable("Document", Category = "MasterData")]
            [PermissionResource("documents", Category = "Master Data", Module = "Attachments")]
internal class DocumentDB
{

    [Column("TYP", Order = 0)]
    [StringLength(20)]
    public required string Type { get; set; }

    [Column("KENNUNG", Order = 1)]
    [StringLength(50)]
    public required string Identifier { get; set; }

    [Column("NR", Order = 2)]
    public int Number { get; set; }

    [Column("INFO")]
    [StringLength(50)]
    public string? Info { get; set; }

    [Column("VERWEIS")]
    [StringLength(200)]
    public string? CrossReference { get; set; }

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

public class DocumentDto
{
    [Required]
    [StringLength(20)]
    public required string Type { get; set; }

    [Required]
    [StringLength(50)]
    public required string Identifier { get; set; }

    public int Number { get; set; }

    [StringLength(50)]
    public string? Info { get; set; }

    [StringLength(200)]
    public string? CrossReference { get; set; }

    /// <summary>
    /// IsUpload and Available have no matching column on DocumentDB, so they are not read from the
    /// table.
    /// </summary>
    public bool IsUpload { get; set; }

    public bool Available { get; set; }

    public DateTime? CreatedTimestamp { get; set; }

    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }

    public string? ModifiedUser { get; set; }
}
