/*
 * Maps attachment records in BEAS_DOKUMENT for Entity Framework Core. A record is identified by
 * Type, Identifier and a running Number. It also holds a cross-reference string and who created
 * and last changed it. The entity is audited as Document and guarded by the "documents" permission
 * resource.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Document;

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

    /// <summary>
    /// Number separates several records that share the same Type and Identifier.
    /// </summary>
    [Column("NR", Order = 2)]
    public int Number { get; set; }

    [Column("INFO")]
    [StringLength(50)]
    public string? Info { get; set; }

    [Column("VERWEIS")]
    [StringLength(200)]
    public string? CrossReference { get; set; }

    /// <summary>
    /// Created and modified stamps are nullable, so older or imported rows may have none.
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
