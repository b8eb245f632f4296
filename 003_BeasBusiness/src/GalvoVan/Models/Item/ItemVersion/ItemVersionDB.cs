/*
 * Maps one row of BEAS_ITEM_VERSION to an entity keyed by item code plus version, so an item can
 * hold several versions but each code-and-version pair appears once. The nullable columns carry
 * the version's description, drawing number, bill-of-materials and routing references, status
 * code, release and block flags, and a validity date range.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using Microsoft.OData.ModelBuilder;

namespace BeasBusiness.Models.Item.ItemVersion
{
    [Table("BEAS_ITEM_VERSION")]
    [PrimaryKey(nameof(ItemVersionDB.ItemCode), nameof(ItemVersionDB.Version))]
    [Auditable("ItemVersion", Category = "MasterData")]
    [NoPermissionResource("Covered by 'items'")]
    internal class ItemVersionDB
    {
        [Key]
        [Column("ItemCode", Order = 0)]
        [StringLength(60)]
        public required string ItemCode { get; set; }

        internal virtual ItemDB Item { get; set; }

        [Key]
        [Column("Version", Order = 1)]
        [StringLength(20)]
        public required string Version { get; set; }

        [Column("DESCRIPTION")]
        [StringLength(200)]
        public string? Description { get; set; }

        /// <summary>
        /// Column ZNR is read into DrawingNumber, so renaming the property leaves the table column
        /// unchanged.
        /// </summary>
        [Column("ZNR")]
        [StringLength(50)]
        public string? DrawingNumber { get; set; }

        [Column("StlItemCode")]
        [StringLength(60)]
        public string? StlItemCode { get; set; }

        [Column("RoutingId")]
        [StringLength(60)]
        public string? RoutingId { get; set; }

        [Column("Status")]
        [StringLength(20)]
        public string? Status { get; set; }

        [Column("Release")]
        public int? Release { get; set; }

        [Column("Block")]
        public int? Block { get; set; }

        [Column("RevisionLevel")]
        [StringLength(50)]
        public string? RevisionLevel { get; set; }

        /// <summary>
        /// DateFrom and DateTo exist only on this entity, not on ItemVersionDomain or
        /// ItemVersionDto.
        /// </summary>
        [Column("DateFrom")]
        public DateTime? DateFrom { get; set; }

        [Column("DateTo")]
        public DateTime? DateTo { get; set; }
    }
}
