/*
 * Maps keyless rows of BEAS_FTPOS_RESERVIERUNG: a serial number reserved for a work-order
 * position, with its total and open quantity. Without a key, EF Core cannot track single rows to
 * update or delete them.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.WorkOrder.WorkOrderPositionReservation
{
    [Keyless]
    [Table("BEAS_FTPOS_RESERVIERUNG")]
    [NotAuditable("Keyless cascade child (position reservations); removed set-based with the position, whose own delete is audited")]
    [NoPermissionResource("Covered by 'work-order-positions'")]
    class WorkOrderPositionReservationDB
    {
        [Column("BELNR_ID")]
        public int DocEntry { get; set; }

        [Column("BELPOS_ID")]
        public int LineNumber { get; set; }

        /// <summary>
        /// The ITEM column is read into SerialNumber; it starts as an empty string on a newly
        /// constructed object.
        /// </summary>
        [Column("ITEM")]
        public string SerialNumber { get; set; } = string.Empty;

        [Column("Quantity")]
        public decimal? Quantity { get; set; }

        [Column("OpenQty")]
        public decimal? OpenQuantity { get; set; }
    }
}
