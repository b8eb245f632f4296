using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Warehouse.WarehouseRule
{
    /// <summary>
    /// Rule header with a composite key of BinGroup and BinType. The same code may therefore exist
    /// once as an item rule and once as a group rule.
    /// </summary>
    [Table("BEAS_OWHS_BINDEF")]
    [PrimaryKey(nameof(Code), nameof(Type))]
    [Auditable("WarehouseRule", Category = "MasterData")]
    [PermissionResource("warehouse-rules", Module = "Inventory", Category = "Master Data")]
    public class WarehouseRuleDB
    {
        /// <summary>
        /// Maps to BEAS_OWHS_BINDEF.BinGroup — logical name "Code" preserved for callers.
        /// </summary>
        [Key]
        [Column("BinGroup")]
        [StringLength(50)]
        public required string Code { get; set; }

        /// <summary>
        /// Maps to BEAS_OWHS_BINDEF.BinType ('I' = Item rule, 'G' = Group rule). Logical name "Type" preserved.
        /// </summary>
        [Key]
        [Column("BinType")]
        [StringLength(1)]
        public required string Type { get; set; }

        /// <summary>
        /// Maps to BEAS_OWHS_BINDEF.DESCRIPTION.
        /// </summary>
        [Column("DESCRIPTION")]
        [StringLength(255)]
        public string? Description { get; set; }

        /// <summary>
        /// ERF columns hold the creation timestamp and user, and AND columns hold the last change.
        /// </summary>
        [Column("ERFTSTAMP")]
        public DateTime? CreatedTimestamp { get; set; }

        /// <summary>
        /// Column limit is 25 characters, so a longer user name cannot be stored.
        /// </summary>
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
