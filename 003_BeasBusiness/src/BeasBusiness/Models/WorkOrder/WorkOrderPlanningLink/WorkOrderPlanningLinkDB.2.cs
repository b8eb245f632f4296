using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.WorkOrder.WorkOrderPlanningLink
{

    /// <summary>
    /// Directed edge between two nodes of the same planning run; the key allows only one edge per
    /// from/to pair within a planning id.
    /// </summary>
    [Table("BEAS_FTPLANUNG_LINK")]
    [PrimaryKey("PlanningId", "FromNumber", "ToNumber")]
    [NoPermissionResource("Covered by 'work-order-positions'")]
    [NotAuditable("Scheduling output; rewritten wholesale on every capacity run and removed set-based with the position, whose own delete is audited")]
    internal class WorkOrderPlanningLinkDB
    {
        /// <summary>
        /// Planning definition key (PLANNING_ID)
        /// </summary>
        [Column("PLANNING_ID")]
        [StringLength(20)]
        public required string PlanningId { get; set; }

        /// <summary>
        /// Source node number (VON_NUMMER)
        /// </summary>
        [Column("VON_NUMMER")]
        [StringLength(30)]
        public required string FromNumber { get; set; }

        /// <summary>
        /// Target node number (ZU_NUMMER)
        /// </summary>
        [Column("ZU_NUMMER")]
        [StringLength(30)]
        public required string ToNumber { get; set; }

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
        /// Edge type (LINKTYP)
        /// </summary>
        [Column("LINKTYP")]
        [StringLength(1)]
        public string? LinkType { get; set; }
    }
}
