using BeasBusiness.Models.Item;

namespace BeasBusiness.Models.Item.ItemVersion {
    /// <summary>
    /// Create/Update shape for an item version.
    /// </summary>
    public class ItemVersionDto {
        /// <summary>Parent item code (OITM.ItemCode) — part of the composite key.</summary>
        public required string ItemCode { get; set; }

        /// <summary>Version (revision) identifier — part of the composite key.</summary>
        public required string Version { get; set; }

        /// <summary>Free-text description of this version.</summary>
        public string? Description { get; set; }

        /// <summary>Drawing number of this version.</summary>
        public string? DrawingNumber { get; set; }

        /// <summary>SAP item code the bill of materials is based on.</summary>
        public string? StlItemCode { get; set; }

        /// <summary>Routing identifier for this version's operation path.</summary>
        public string? RoutingId { get; set; }

        /// <summary>Status code (BEAS_ITEM_VERSION_STATUS.Status lookup).</summary>
        public string? Status { get; set; }

        /// <summary>Release number.</summary>
        public int? Release { get; set; }

        /// <summary>Work order group.</summary>
        public int? Block { get; set; }
    }
}
