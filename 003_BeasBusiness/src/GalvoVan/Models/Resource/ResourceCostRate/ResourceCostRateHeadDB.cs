using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Resource.ResourceCostRate;

/// <summary>
/// One row per cost rate code, not tied to any resource. The per-resource amounts live in
/// BEAS_APLATZ_COSTRATE, keyed by resource and this code.
/// </summary>
[Table("BEAS_APLATZ_COSTRATEHEAD")]
[PrimaryKey(nameof(CostRateCode))]
[Auditable("ResourceCostRateHead", Category = "MasterData")]
[NoPermissionResource("Covered by 'resources'")]
internal class ResourceCostRateHeadDB
{
    [Key]
    [Column("CostRate")]
    [StringLength(20)]
    public required string CostRateCode { get; set; }

    [Column("DESCRIPTION")]
    [StringLength(100)]
    public string? Description { get; set; }

    /// <summary>
    /// Both bounds are nullable, so a rate may have no start date, no end date, or neither.
    /// </summary>
    [Column("FromDate")]
    public DateTime? ValidFrom { get; set; }

    [Column("ToDate")]
    public DateTime? ValidTo { get; set; }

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
