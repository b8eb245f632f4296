/*
 * Maps the cost rate header table BEAS_APLATZ_COSTRATEHEAD for Entity Framework Core, keyed by a
 * short code with a description and a validity range. It also defines a public DTO carrying the
 * same data for use outside the internal entity.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Audit;

namespace BeasBusiness.Models.Resource.ResourceCostRate
{
    [Table("BEAS_APLATZ_COSTRATEHEAD")]
    [PrimaryKey("CostRateCode")]
    [NoPermissionResource("Covered by 'resources'")]
    [Auditable("ResourceCostRateHead", Category = "MasterData")]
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
        /// Both bounds are nullable, and nothing here checks that ValidFrom is not later than
        /// ValidTo.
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

    public class ResourceCostRateHeadDto
    {
        /// <summary>
        /// Required rejects null and, by default, empty strings when validated. The 20-character
        /// limit matches the entity's CostRate column, where the property is named CostRateCode
        /// instead.
        /// </summary>
        [Required]
        [StringLength(20)]
        public required string CostRate { get; set; }
        [StringLength(100)]
        public string? Description { get; set; }
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }

        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }


    }
}
