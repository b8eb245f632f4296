/*
 * Maps the BEAS_ITEM_VERSION_STATUS catalog, one row per status code, to a read-only entity. Each
 * status carries a description and nullable integer flags for release, block, work-order,
 * purchase-order and planning steps. ItemVersionStatusDto exposes only the code and the
 * description.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using Microsoft.OData.ModelBuilder;

namespace BeasBusiness.Models.Item.ItemVersion
{
    [Table("BEAS_ITEM_VERSION_STATUS")]
    [PrimaryKey(nameof(ItemVersionStatusDB.Status))]
    [NotAuditable("Read-only BEAS version-status catalog; written by the BEAS backend, not this service")]
    [NoPermissionResource("Covered by 'items'")]
    internal class ItemVersionStatusDB
    {
        /// <summary>
        /// The 20-character key has the same width as the Status column on ItemVersionDB.
        /// </summary>
        [Key]
        [Column("Status")]
        [StringLength(20)]
        public required string Status { get; set; }

        [Column("DESCRIPTION")]
        [StringLength(255)]
        public string? Description { get; set; }

        /// <summary>
        /// The flags are nullable int, so an unset value reads as null rather than zero.
        /// </summary>
        [Column("Release")]
        public int? Release { get; set; }

        [Column("Block")]
        public int? Block { get; set; }

        [Column("CanReservationWo")]
        public int? CanReservationWo { get; set; }

        [Column("CanIssueWo")]
        public int? CanIssueWo { get; set; }

        [Column("CanPurchaseOrder")]
        public int? CanPurchaseOrder { get; set; }

        [Column("CanCreateWo")]
        public int? CanCreateWo { get; set; }

        [Column("CanModifyWo")]
        public int? CanModifyWo { get; set; }

        [Column("STARTDISPOSITION")]
        public int? StartDisposition { get; set; }

        [Column("STARTTIMEREQUEST")]
        public int? StartTimeRequest { get; set; }

        [Column("STARTBOOKING")]
        public int? StartBooking { get; set; }

        /// <summary>
        /// Column STARTCAPACITYPLANUNG keeps its table spelling. Only the property name
        /// StartCapacityPlanning differs, so the Column string must stay as it is.
        /// </summary>
        [Column("STARTCAPACITYPLANUNG")]
        public int? StartCapacityPlanning { get; set; }

        [Column("Confirmed")]
        public int? Confirmed { get; set; }
    }
}
