/*
 * Maps one resource-pool entry of scheduling output to the BEAS_FTPOOL table. A row is identified
 * by resource, pool, work order, position and operation together, so the same operation can appear
 * once for each resource and pool pair. It has no permission resource of its own and is not
 * audited, for the same stated reason as the planning tables.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.WorkOrder.WorkOrderPool
{

    /// <summary>
    /// All five key columns are needed to tell rows apart; repeating the full tuple is rejected,
    /// while any shorter subset may repeat.
    /// </summary>
    [Table("BEAS_FTPOOL")]
    [PrimaryKey("ResourceId", "PoolId", "DocEntry", "LineNumber", "PosId")]
    [NoPermissionResource("Covered by 'work-order-positions'")]
    [NotAuditable("Scheduling output; rewritten wholesale on every capacity run and removed set-based with the position, whose own delete is audited")]
    internal class WorkOrderPoolDB
    {
        /// <summary>
        /// Resource key (APLATZ_ID)
        /// </summary>
        [Column("APLATZ_ID")]
        [StringLength(20)]
        public required string ResourceId { get; set; }

        /// <summary>
        /// Pool key (POOL_ID)
        /// </summary>
        [Column("POOL_ID")]
        public int PoolId { get; set; }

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

        /// <summary>
        /// Operation key (POS_ID)
        /// </summary>
        [Column("POS_ID")]
        public int PosId { get; set; }

        /// <summary>
        /// Optional free text of up to 255 characters.
        /// </summary>
        [Column("BEZ")]
        [StringLength(255)]
        public string? Description { get; set; }

        /// <summary>
        /// Both bounds are nullable, so an entry may have an open start, an open end or neither.
        /// </summary>
        [Column("VON")]
        public DateTime? StartDate { get; set; }

        [Column("BIS")]
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Availability flag
        /// </summary>
        [Column("VERF")]
        [StringLength(1)]
        public string? Available { get; set; }

        /// <summary>
        /// Time in hours
        /// </summary>
        [Column("ZEIT")]
        [Precision(19, 6)]
        public decimal? TimeHours { get; set; }
    }
}
