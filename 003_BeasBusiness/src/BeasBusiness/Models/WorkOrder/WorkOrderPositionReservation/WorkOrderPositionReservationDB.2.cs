using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.WorkOrder.WorkOrderPositionReservation
{

    /// <summary>
    /// Slim keyless entity for BEAS_FTPOS_RESERVIERUNG, holding only the key columns.
    /// </summary>
    [NotAuditable("Keyless cascade child (position reservations); removed set-based with the position, whose own delete is audited")]
    [Keyless]
    [Table("BEAS_FTPOS_RESERVIERUNG")]
    [NoPermissionResource("Covered by 'work-order-positions'")]
    internal class WorkOrderPositionReservationDB
    {
        /// <summary>
        /// Work order key (BELNR_ID)
        /// </summary>
        [Column("BELNR_ID")]
        public int DocEntry { get; set; }

        /// <summary>
        /// Position key (BELPOS_ID)
        /// </summary>
        [Column("BELPOS_ID")]
        public int LineNumber { get; set; }
    }
}
