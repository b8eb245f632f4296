/*
 * Maps the BEAS_MATGRP table for Entity Framework Core as MaterialGroupDB, keyed by the group code
 * and marked for auditing and for permission checks under the "material-groups" resource. Each
 * group owns a set of MaterialGroupSurchargeDB rows, reached through Surcharges and joined on the
 * same GRUPPE column. MaterialGroupDomain is a slimmer model that keeps only the code and
 * description.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Item.MaterialGroup;

[PermissionResource("material-groups", Category = "Master Data", Module = "Materials")]
[Table("BEAS_MATGRP")]
[PrimaryKey(nameof(Code))]
[Auditable("MaterialGroup", Category = "MasterData")]
internal class MaterialGroupDB
{
    /// <summary>
    /// Single-column key, also named by the class-level PrimaryKey attribute; because it is
    /// required, an instance can't be built without it, and it is capped at 20 characters.
    /// </summary>
    [Key]
    [Column("GRUPPE")]
    [StringLength(20)]
    public required string Code { get; set; }

    [Column("ZUSATZINFO")]
    [StringLength(255)]
    public string? Description { get; set; }

    [Column("GEKOZUSCHLAGVK")]
    public decimal? FullCostsSurchargePercent { get; set; }

    [Column("GEKOZUSCHLAGGK")]
    public decimal? MarginalCostsSurchargePercent { get; set; }

    [Column("ACCOUNT_VK")]
    [StringLength(15)]
    public string? FullCostsAccount { get; set; }

    [Column("ACCOUNT_GK")]
    [StringLength(15)]
    public string? MarginalCostsAccount { get; set; }

    [Column("ACCOUNT_F")]
    [StringLength(15)]
    public string? AccountF { get; set; }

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

    [Column("BITMAP_ID")]
    [StringLength(50)]
    public string? BitmapId { get; set; }

    [Column("COLOR_ID")]
    public int? ColorId { get; set; }

    /// <summary>
    /// The creation and change stamps are plain nullable columns, and nothing in this class fills
    /// them.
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

    /// <summary>
    /// Inverse side of MaterialGroupSurchargeDB.MaterialGroup, whose foreign key is
    /// MaterialGroupCode. It starts as an empty HashSet, so a new group has no surcharges rather
    /// than a null set. Being virtual lets lazy-loading proxies override it when they are enabled.
    /// </summary>
    [InverseProperty(nameof(MaterialGroupSurchargeDB.MaterialGroup))]
    public virtual ICollection<MaterialGroupSurchargeDB> Surcharges { get; set; } = new HashSet<MaterialGroupSurchargeDB>();
}

/// <summary>
/// Simple domain model representing a material group.
/// </summary>
internal class MaterialGroupDomain
{
    public required string Code { get; set; }
    public string? Description { get; set; }
}
