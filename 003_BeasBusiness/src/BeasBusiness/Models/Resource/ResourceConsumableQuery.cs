/*
 * Maps the BEAS_APLATZ_STL table, which pairs an AplatzId with an ItemCode and optional Info, to
 * an internal EF Core entity, and defines the public shapes sent to callers. The entity is audited
 * under MasterData and relies on the resources permission rather than its own.
 * ResourceConsumableDto carries ItemName, which has no column here, so whatever builds it must
 * take the name from another source.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Resource;

#region Database

/// <summary>
/// The two-column key lets one item appear under many AplatzId values but only once per AplatzId,
/// so inserting the same pair twice fails.
/// </summary>
[Table("BEAS_APLATZ_STL")]
[PrimaryKey(nameof(AplatzId), nameof(ItemCode))]
[Auditable("ResourceConsumable", Category = "MasterData")]
[NoPermissionResource("Covered by 'resources'")]
internal class ResourceConsumableDB
{
    [Column("APLATZ_ID")]
    [StringLength(20)]
    public required string AplatzId { get; set; }

    [Column("ItemCode")]
    [StringLength(50)]
    public required string ItemCode { get; set; }

    [Column("INFO")]
    [StringLength(100)]
    public string? Info { get; set; }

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
};

#endregion Database

#region Dto

public class ResourceConsumableDto
{
    public required string AplatzId { get; set; }
    public required string ItemCode { get; set; }
    public string? ItemName { get; set; }
    public string? Info { get; set; }
}

public class ResourceCostSetupDto
{
    public bool CostRatePerHour { get; set; }
}

#endregion
