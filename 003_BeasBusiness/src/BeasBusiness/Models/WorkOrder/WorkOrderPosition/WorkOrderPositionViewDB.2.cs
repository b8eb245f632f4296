using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition
{

    /// <summary>
    /// Entity for the position status and operation-progress columns of a work order position.
    /// </summary>
    internal class WorkOrderPositionViewDB
    {
        /// <summary>
        /// Work order key
        /// </summary>
        [Column("DocEntry")]
        public int DocEntry { get; set; }

        /// <summary>
        /// Position key
        /// </summary>
        [Column("LineNumber")]
        public int LineNumber { get; set; }

        /// <summary>
        /// Position status indicator
        /// </summary>
        [Column("PositionClosed")]
        public int PositionClosed { get; set; }

        /// <summary>
        /// End date of the position
        /// </summary>
        [Column("EndDate")]
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Worked time of the position
        /// </summary>
        [Column("WORKTIME")]
        [Precision(19, 6)]
        public decimal? WorkTime { get; set; }

        /// <summary>
        /// Planned time of the position
        /// </summary>
        [Column("PLANNEDTIME")]
        [Precision(19, 6)]
        public decimal? PlannedTime { get; set; }

        /// <summary>
        /// Produced quantity of the position
        /// </summary>
        [Column("QuantityProduced")]
        [Precision(19, 6)]
        public decimal? QuantityProduced { get; set; }

        /// <summary>
        /// Produced quantity of the position in warehouse unit
        /// </summary>
        [Column("QuantityWhsUnit")]
        [Precision(19, 6)]
        public decimal? QuantityWhsUnit { get; set; }
    }
}
