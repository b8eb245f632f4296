/*
 * Maps one resource group from BEAS_APLATZGRUPPE through EF Core, keyed by its code. A row holds a
 * description, creation and change stamps, a sort value, bitmap and color ids and four free text
 * fields. Unlike the allocation and calendar tables, it registers its own permission resource,
 * 'resource-groups', and it is audited under MasterData.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ResourceGroup;

[PermissionResource("resource-groups", Category = "Master Data", Module = "Resources")]
[Table("BEAS_APLATZGRUPPE")]
[PrimaryKey(nameof(Code))]
[Auditable("ResourceGroup", Category = "MasterData")]
internal class ResourceGroupDB
{
    /// <summary>
    /// Code is the whole primary key, holds up to 30 characters and must be set at construction.
    /// </summary>
    [Key]
    [Column("GRUPPE")]
    [StringLength(30)]
    public required string Code { get; set; }

    [Column("BEZ")]
    [StringLength(255)]
    public string? Description { get; set; }

    /// <summary>
    /// The created and modified stamp and user columns are plain properties; nothing in this class
    /// fills them.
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

    [Column("OPTIMIZED_SORT")]
    public int? OptimizedSort { get; set; }

    [Column("BITMAP_ID")]
    [StringLength(50)]
    public string? BitmapId { get; set; }

    [Column("COLOR_ID")]
    public int? ColorId { get; set; }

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
}
