/*
 * Maps BEAS_AGTYP to OperationTypeDB for Entity Framework Core. Besides its descriptive fields, it
 * holds a run of option columns stored as nullable integers, which OperationTypeDto presents as
 * nullable booleans. It also carries creation and change stamps.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Item.OperationType;

/// <summary>
/// Database entity for an operation type; BEAS_AGTYP is keyed by Code, and changes are audited
/// under the "operation-types" permission resource.
/// </summary>
[PermissionResource("operation-types", Category = "Master Data", Module = "Operations")]
[Table("BEAS_AGTYP")]
[PrimaryKey(nameof(Code))]
[Auditable("OperationType", Category = "MasterData")]
internal class OperationTypeDB
{
    [Key]
    [Column("AGTYP")]
    [StringLength(20)]
    public required string Code { get; set; }

    /// <summary>
    /// Separate from the string key Code, and nullable, so a row may lack it.
    /// </summary>
    [Column("AGTYPID")]
    public int? InternalId { get; set; }

    [Column("DESCRIPTION")]
    [StringLength(100)]
    public string? Description { get; set; }

    [Column("BITMAP_ID")]
    [StringLength(50)]
    public string? BitmapId { get; set; }

    [Column("COLOR_ID")]
    public int? ColorId { get; set; }

    [Column("EXTERNAL_ID")]
    public int? ExternalId { get; set; }

    /// <summary>
    /// The column name is taken exactly as written in the attribute, CREATESETVICEORDER, and is not
    /// derived from the property name, so renaming the property leaves the mapping unchanged.
    /// </summary>
    [Column("CREATESETVICEORDER")]
    public int? CreateServiceOrder { get; set; }

    [Column("CREATEPURCHASEORDER")]
    public int? CreatePurchaseOrder { get; set; }

    /// <summary>
    /// This is the only column named in lower case here; the attribute's spelling is what Entity
    /// Framework sends to the database.
    /// </summary>
    [Column("createTime")]
    public int? CreateTime { get; set; }

    [Column("CREATECOSTS")]
    public int? CreateCosts { get; set; }

    [Column("CREATESTEP")]
    public int? CreateStep { get; set; }

    [Column("WITHOUTTIME")]
    public int? WithoutTime { get; set; }

    [Column("MILESTONE")]
    public int? Milestone { get; set; }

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
