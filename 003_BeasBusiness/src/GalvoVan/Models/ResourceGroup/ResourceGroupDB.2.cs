using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ResourceGroup;

/// <summary>
/// Entity for BEAS_APLATZGRUPPE, keyed by the group code (GRUPPE, up to 30 characters). Unlike the
/// allocation and calendar tables, this one has its own 'resource-groups' permission and is audited
/// as MasterData. The ERF and AND columns carry the creation and modification stamp together with
/// the user who made the change, and each user name is capped at 25 characters.
/// </summary>
[PermissionResource("resource-groups", Category = "Master Data", Module = "Resources")]
[Auditable("ResourceGroup", Category = "MasterData")]
[Table("BEAS_APLATZGRUPPE")]
[PrimaryKey(nameof(Code))]
internal class ResourceGroupDB
{
    /// <summary>
    ///     Code of resource group (primary key).
    /// </summary>
    [Key]
    [Column("GRUPPE")]
    [StringLength(30)]
    public required string Code { get; set; }

    /// <summary>
    ///     Description of resource group.
    /// </summary>
    [Column("BEZ")]
    [StringLength(255)]
    public string? Description { get; set; }

    /// <summary>
    ///     Timestamp of creation.
    /// </summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>
    ///     User who created.
    /// </summary>
    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    /// <summary>
    ///     Timestamp of modification.
    /// </summary>
    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    /// <summary>
    ///     User who modified.
    /// </summary>
    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }

    /// <summary>
    ///     Optimized sort order.
    /// </summary>
    [Column("OPTIMIZED_SORT")]
    public int? OptimizedSort { get; set; }

    /// <summary>
    ///     Bitmap ID for visual representation.
    /// </summary>
    [Column("BITMAP_ID")]
    [StringLength(50)]
    public string? BitmapId { get; set; }

    /// <summary>
    ///     Color ID.
    /// </summary>
    [Column("COLOR_ID")]
    public int? ColorId { get; set; }

    /// <summary>
    ///     User defined field 1.
    /// </summary>
    [Column("UDF1")]
    [StringLength(50)]
    public string? UDF1 { get; set; }

    /// <summary>
    ///     User defined field 2.
    /// </summary>
    [Column("UDF2")]
    [StringLength(50)]
    public string? UDF2 { get; set; }

    /// <summary>
    ///     User defined field 3.
    /// </summary>
    [Column("UDF3")]
    [StringLength(50)]
    public string? UDF3 { get; set; }

    /// <summary>
    ///     User defined field 4.
    /// </summary>
    [Column("UDF4")]
    [StringLength(50)]
    public string? UDF4 { get; set; }
}
