using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Item.ItemVersion {
    /// <summary>
    /// Catalog validating BEAS_ITEM_VERSION.Status. Read-only, written by
    /// the BEAS backend (never via this service).
    /// </summary>
    [Table("BEAS_ITEM_VERSION_STATUS")]
    [PrimaryKey(nameof(Status))]
    [NoPermissionResource("Covered by 'items'")]
    [NotAuditable("Read-only BEAS version-status catalog; written by the BEAS backend, not this service")]
    internal class ItemVersionStatusDB {
        /// <summary>Status code — the version-level status, validating BEAS_ITEM_VERSION.Status.</summary>
        [Key]
        [Column("Status")]
        [StringLength(20)]
        public required string Status { get; set; }

        /// <summary>Free-text description of this status.</summary>
        [Column("DESCRIPTION")]
        [StringLength(255)]
        public string? Description { get; set; }

        /// <summary>1 when a reservation-from-WO transaction is allowed against an item version with this status.</summary>
        [Column("CanReservationWo")]
        public int? CanReservationWo { get; set; }

        /// <summary>1 when an issue-to-WO transaction is allowed against an item version with this status.</summary>
        [Column("CanIssueWo")]
        public int? CanIssueWo { get; set; }
    }
}
