using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Resource.ResourceCostRate;

/// <summary>
/// One row per resource and cost rate code. The CostRate column matches the key of
/// BEAS_APLATZ_COSTRATEHEAD, which holds the description and validity dates. No navigation links
/// the two here.
/// </summary>
[Table("BEAS_APLATZ_COSTRATE")]
[PrimaryKey(nameof(ResourceCode), nameof(CostRateCode))]
[Auditable("ResourceCostRate", Category = "MasterData")]
[NoPermissionResource("Covered by 'resources'")]
internal class ResourceCostRateDB
{
    [Key]
    [Column("APLATZ_ID", Order = 0)]
    [StringLength(20)]
    public required string ResourceCode { get; set; }

    /// <summary>
    /// The property is CostRateCode, while ResourceCostRateDto calls the same value CostRate.
    /// </summary>
    [Key]
    [Column("CostRate", Order = 1)]
    [StringLength(20)]
    public required string CostRateCode { get; set; }

    /// <summary>
    /// Full cost rate (Vollkostenbedarf) from BEAS_APLATZ_COSTRATE.VOLLKOSTBED.
    /// </summary>
    [Column("VOLLKOSTBED")]
    [Precision(19, 6)]
    public decimal? FullCost { get; set; }

    /// <summary>
    /// Overhead cost rate (GK - Gemeinkosten) from BEAS_APLATZ_COSTRATE.GKBED.
    /// </summary>
    [Column("GKBED")]
    [Precision(19, 6)]
    public decimal? Overhead { get; set; }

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
