/*
 * Describes the BEAS_APL_HEADER table, one row per ItemCode, as an internal EF Core entity, with
 * an internal two-field domain class and a public DTO that mirrors every column. The entity is
 * registered as the routing-headers permission resource and audited under Inventory, so changes to
 * it are tracked there. Entity and DTO properties match one to one in name and nullable type, so
 * copying between them needs no type conversion.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.RoutingHeader;

#region Header

/// <summary>
/// Unlike child tables that point to another resource through NoPermissionResource, this entity is
/// itself a permission resource in the BOM &amp; Routing module.
/// </summary>
[PermissionResource("routing-headers", Category = AppPermissionCategories.Inventory, Module = "BOM & Routing")]
[Table("BEAS_APL_HEADER")]
[PrimaryKey(nameof(ItemCode))]
[Auditable("RoutingHeader", Category = "Inventory")]
internal class RoutingHeaderDB
{
    /// <summary>
    /// Both [Key] and the class-level PrimaryKey name ItemCode, so the key is a single column; its
    /// 60-character limit is wider than the 50 allowed for ForItemCode, so not every header
    /// ItemCode fits into ForItemCode.
    /// </summary>
    [Key]
    [Column("ItemCode")]
    [StringLength(60)]
    public required string ItemCode { get; set; }

    [Column("ForItemCode")]
    [StringLength(50)]
    public string? ForItemCode { get; set; }

    [Column("MatchCode")]
    [StringLength(50)]
    public string? MatchCode { get; set; }

    [Column("TYP")]
    [StringLength(20)]
    public string? Type { get; set; }

    [Column("DESCRIPTION")]
    [StringLength(255)]
    public string? Description { get; set; }

    [Column("Remarks")]
    [StringLength(255)]
    public string? Remarks { get; set; }

    [Column("COLORID")]
    public int? ColorId { get; set; }

    [Column("BITMAPNAME")]
    [StringLength(50)]
    public string? BitmapName { get; set; }

    [Column("RevisionLevel")]
    [StringLength(30)]
    public string? RevisionLevel { get; set; }

    [Column("Version")]
    [StringLength(20)]
    public string? Version { get; set; }

    [Column("Status")]
    [StringLength(20)]
    public string? Status { get; set; }

    /// <summary>
    /// CanModify, Release and Block are stored as nullable integers, not booleans, so null, zero
    /// and other values stay distinct when read and written back.
    /// </summary>
    [Column("CanModify")]
    public int? CanModify { get; set; }

    [Column("Release")]
    public int? Release { get; set; }

    [Column("ReleasePersName")]
    [StringLength(50)]
    public string? ReleasePersName { get; set; }
    
    [Column("ReleaseStationId")]
    [StringLength(20)]
    public string? ReleaseStationId { get; set; }

    [Column("ReleaseDate")]
    public DateTime? ReleaseDate { get; set; }

    /// <summary>
    /// DateFrom and DateTo are both nullable, and nothing in this class requires DateFrom to come
    /// before DateTo.
    /// </summary>
    [Column("DateFrom")]
    public DateTime? DateFrom { get; set; }

    [Column("DateTo")]
    public DateTime? DateTo { get; set; }

    [Column("Block")]
    public int? Block { get; set; }

    [Column("BlockReason")]
    [StringLength(50)]
    public string? BlockReason { get; set; }

    [Column("BlockName")]
    [StringLength(50)]
    public string? BlockName { get; set; }

    [Column("BlockDate")]
    public DateTime? BlockDate { get; set; }

    [Column("AccessGroup")]
    [StringLength(20)]
    public string? AccessGroup { get; set; }

    /// <summary>
    /// UDF1 to UDF15 are fifteen free string columns of at most 50 characters each, mapped to
    /// properties of the same name.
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

    [Column("UDF5")]
    [StringLength(50)]
    public string? UDF5 { get; set; }

    [Column("UDF6")]
    [StringLength(50)]
    public string? UDF6 { get; set; }

    [Column("UDF7")]
    [StringLength(50)]
    public string? UDF7 { get; set; }

    [Column("UDF8")]
    [StringLength(50)]
    public string? UDF8 { get; set; }

    [Column("UDF9")]
    [StringLength(50)]
    public string? UDF9 { get; set; }

    [Column("UDF10")]
    [StringLength(50)]
    public string? UDF10 { get; set; }

    [Column("UDF11")]
    [StringLength(50)]
    public string? UDF11 { get; set; }

    [Column("UDF12")]
    [StringLength(50)]
    public string? UDF12 { get; set; }

    [Column("UDF13")]
    [StringLength(50)]
    public string? UDF13 { get; set; }

    [Column("UDF14")]
    [StringLength(50)]
    public string? UDF14 { get; set; }

    [Column("UDF15")]
    [StringLength(50)]
    public string? UDF15 { get; set; }

    /// <summary>
    /// Creation and modification stamps and user names, with user names limited to 25 characters;
    /// nothing in this class fills them.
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

#endregion

#region Domain

/// <summary>
/// Carries only ItemCode and Description, none of the release, block or user-defined columns.
/// </summary>
internal class RoutingHeaderDomain
{
    public required string ItemCode { get; set; }
    public string? Description { get; set; }
}

#endregion

#region Dto

public class RoutingHeaderDto
{
    /// <summary>
    /// The required keyword only forces the property to be set when the object is created, so an
    /// empty string would still pass; MinLength(1) makes validation reject it.
    /// </summary>
    [MinLength(1)]
    public required string ItemCode { get; set; }
    /// <summary>
    /// The remaining properties copy the entity columns with the same names and nullable types but
    /// without StringLength, so lengths are not checked at this level.
    /// </summary>
    public string? ForItemCode { get; set; }
    public string? MatchCode { get; set; }
    public string? Type { get; set; }
    public string? Description { get; set; }
    public string? Remarks { get; set; }
    public int? ColorId { get; set; }
    public string? BitmapName { get; set; }
    public string? RevisionLevel { get; set; }
    public string? Version { get; set; }
    public string? Status { get; set; }
    public int? CanModify { get; set; }
    public int? Release { get; set; }
    public string? ReleasePersName { get; set; }
    public string? ReleaseStationId { get; set; }
    public DateTime? ReleaseDate { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public int? Block { get; set; }
    public string? BlockReason { get; set; }
    public string? BlockName { get; set; }
    public DateTime? BlockDate { get; set; }
    public string? AccessGroup { get; set; }
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }
    public string? UDF5 { get; set; }
    public string? UDF6 { get; set; }
    public string? UDF7 { get; set; }
    public string? UDF8 { get; set; }
    public string? UDF9 { get; set; }
    public string? UDF10 { get; set; }
    public string? UDF11 { get; set; }
    public string? UDF12 { get; set; }
    public string? UDF13 { get; set; }
    public string? UDF14 { get; set; }
    public string? UDF15 { get; set; }
    /// <summary>
    /// The audit columns are exposed too, so callers can see who created and last changed a header
    /// and when.
    /// </summary>
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}

#endregion
