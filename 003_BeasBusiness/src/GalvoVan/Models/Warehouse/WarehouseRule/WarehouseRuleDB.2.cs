/*
 * Maps BEAS_OWHS_BINDEF to an EF Core entity identified by a bin group code and a one-character
 * bin type, with an optional description.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Warehouse.WarehouseRule
{
    /// <summary>
    /// The composite key lets one bin group have several rows that differ by type.
    /// WarehouseRuleLineDB repeats these two columns and adds a line id.
    /// </summary>
    [Table("BEAS_OWHS_BINDEF")]
    [PrimaryKey(nameof(Code), nameof(Type))]
    [Auditable("WarehouseRule", Category = "MasterData")]
    [NoPermissionResource("Covered by 'warehouses'")]
    public class WarehouseRuleDB
    {
        [Key]
        [Column("BinGroup")]
        [StringLength(50)]
        public required string Code { get; set; }

        [Key]
        [Column("BinType")]
        [StringLength(1)]
        public required string Type { get; set; }

        [Column("DESCRIPTION")]
        [StringLength(255)]
        public string? Description { get; set; }
    }
}
