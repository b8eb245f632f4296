using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Item.ItemVersion {
    /// <summary>
    /// A BEAS item "version" — a revision record for an item, holding
    /// drawing, bill of materials and routing references keyed by
    /// (ItemCode, Version).
    /// </summary>
    [Table("BEAS_ITEM_VERSION")]
    [PrimaryKey(nameof(ItemCode), nameof(Version))]
    [Auditable("ItemVersion", Category = "Inventory")]
    [NoPermissionResource("Covered by 'items'")]
    internal class ItemVersionDB {
        /// <summary>Parent item code (OITM.ItemCode) — part of the composite key.</summary>
        [Key]
        [Column("ItemCode", Order = 0)]
        [StringLength(60)]
        public required string ItemCode { get; set; }

        /// <summary>Navigation to the parent item.</summary>
        internal virtual ItemDB Item { get; set; } = null!;

        /// <summary>Version (revision) identifier — part of the composite key.</summary>
        [Key]
        [Column("Version", Order = 1)]
        [StringLength(20)]
        public required string Version { get; set; }

        /// <summary>Free-text description of this version.</summary>
        [Column("DESCRIPTION")]
        [StringLength(200)]
        public string? Description { get; set; }

        /// <summary>Drawing number of this version.</summary>
        [Column("ZNR")]
        [StringLength(50)]
        public string? DrawingNumber { get; set; }

        /// <summary>SAP item code the bill of materials is based on.</summary>
        [Column("StlItemCode")]
        [StringLength(60)]
        public string? StlItemCode { get; set; }

        /// <summary>Routing identifier for this version's operation path.</summary>
        [Column("RoutingId")]
        [StringLength(60)]
        public string? RoutingId { get; set; }

        /// <summary>Status code (BEAS_ITEM_VERSION_STATUS.Status lookup).</summary>
        [Column("Status")]
        [StringLength(20)]
        public string? Status { get; set; }

        /// <summary>Release number.</summary>
        [Column("Release")]
        public int? Release { get; set; }

        /// <summary>Work order group.</summary>
        [Column("Block")]
        public int? Block { get; set; }
    }

    /// <summary>
    /// Domain model for <see cref="ItemVersionDB"/>.
    /// </summary>
    internal class ItemVersionDomain {
        /// <summary>
        /// This holds only the key and the description, so drawing number, bill of materials item,
        /// routing, status, release and block from ItemVersionDB are not carried into the domain
        /// model. Code that maps a database row into this type and back would lose those fields.
        /// </summary>
        public required string ItemCode { get; set; }
        /// <summary>
        /// Like the entity navigation, Item uses the null-forgiving default, so it is null until
        /// the mapping step assigns it.
        /// </summary>
        internal virtual ItemDomain Item { get; set; } = null!;
        /// <summary>
        /// Together with ItemCode, this forms the key used by ItemVersionDB. It is limited to
        /// twenty characters in the table, but no length is enforced on this type.
        /// </summary>
        public required string Version { get; set; }
        public string? Description { get; set; }
    }
}
