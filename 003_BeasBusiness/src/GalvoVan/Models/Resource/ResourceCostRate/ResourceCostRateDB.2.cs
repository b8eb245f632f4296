/*
 * Maps one row of table BEAS_APLATZ_COSTRATE for Entity Framework Core. Each row pairs a resource
 * with a cost rate and holds the full-cost and overhead amounts for that pair, along with creation
 * and change stamps.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Resource.ResourceCostRate
{
    /// <summary>
    /// The key is the ordered pair (ResourceCode, CostRateCode), so a resource can hold each cost
    /// rate only once. PrimaryKey lists ResourceCode first, which matches the Order values on the
    /// two Column attributes.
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

        [Key]
        [Column("CostRate", Order = 1)]
        [StringLength(20)]
        public required string CostRateCode { get; set; }

        /// <summary>
        /// Precision(19, 6) allows 13 digits before the point and 6 after, for example
        /// 1234567.123456. Null stores no amount.
        /// </summary>
        [Column("VOLLKOSTBED")]
        [Precision(19, 6)]
        public decimal? FullCost { get; set; }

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
}
