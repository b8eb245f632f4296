/*
 * Maps one node of a scheduling plan to the BEAS_FTPLANUNG table through Entity Framework Core
 * attributes. Rows are identified by planning id plus node number, so one planning id groups many
 * nodes. The work order, position and operation keys are plain columns that tie each node back to
 * its order, and any number of nodes may share them. The link entity's From and To numbers use the
 * same 30-character node number, so links connect nodes within one planning id. The attributes
 * exempt the class from a permission resource of its own and from auditing, for the reasons they
 * state.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.WorkOrder.WorkOrderPlanning
{

    /// <summary>
    /// EF Core tracks rows by the (PlanningId, Number) pair, so two nodes with the same planning id
    /// and number cannot be attached or inserted together.
    /// </summary>
    [Table("BEAS_FTPLANUNG")]
    [PrimaryKey("PlanningId", "Number")]
    [NoPermissionResource("Covered by 'work-order-positions'")]
    [NotAuditable("Scheduling output; rewritten wholesale on every capacity run and removed set-based with the position, whose own delete is audited")]
    internal class WorkOrderPlanningDB
    {
        /// <summary>
        /// Planning definition key (PLANNING_ID)
        /// </summary>
        [Column("PLANNING_ID")]
        [StringLength(20)]
        public required string PlanningId { get; set; }

        /// <summary>
        /// Node number key (NUMMER)
        /// </summary>
        [Column("NUMMER")]
        [StringLength(30)]
        public required string Number { get; set; }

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
        /// Secondary position key (POS2_ID)
        /// </summary>
        [Column("POS2_ID")]
        public int PosId2 { get; set; }

        /// <summary>
        /// The optional columns from here on are nullable, so a node can be stored with only its
        /// keys filled in.
        /// </summary>
        [Column("ZEILENNUMMER")]
        public int? RowNumber { get; set; }

        [Column("APSVIEW")]
        public int? ApsView { get; set; }

        [Column("STRUKTURINFO")]
        [StringLength(255)]
        public string? StructureInfo { get; set; }

        /// <summary>
        /// Resource key (RESOURCE_ID)
        /// </summary>
        [Column("RESOURCE_ID")]
        [StringLength(30)]
        public string? ResourceId { get; set; }

        /// <summary>
        /// Limited to one character, so the resource type is held as a single-letter code.
        /// </summary>
        [Column("RESOURCETYP")]
        [StringLength(1)]
        public string? ResourceType { get; set; }

        [Column("TERMINUEBERSCHNEIDUNG")]
        public int? DateOverlap { get; set; }

        [Column("LIEFERTERMINUEBERSCHNEIDUNG")]
        public int? DeliveryDateOverlap { get; set; }

        [Column("MATERIALBEDARF")]
        public int? MaterialRequirement { get; set; }

        /// <summary>
        /// The start and end pairs are independent nullable columns; nothing here keeps a start
        /// before its end.
        /// </summary>
        [Column("GESAMT_ANFZEIT")]
        public DateTime? TotalStartDate { get; set; }

        [Column("ANFZEIT")]
        public DateTime? StartDate { get; set; }

        [Column("ENDZEIT")]
        public DateTime? EndDate { get; set; }

        [Column("GESAMT_ENDZEIT")]
        public DateTime? TotalEndDate { get; set; }

        /// <summary>
        /// An integer column, so a duration with a fractional part cannot be stored here exactly.
        /// </summary>
        [Column("DAUER")]
        public int? DurationMinutes { get; set; }
    }
}
