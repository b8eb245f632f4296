/*
 * Maps a read model of work-order positions for Entity Framework Core. It holds the position key,
 * a closed indicator, the end date, worked and planned time, and two produced quantities.
 * Precision(19, 6) on the decimals sets the column type EF Core uses.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition
{
    class WorkOrderPositionViewDB
    {
        /// <summary>
        /// The work order document entry.
        /// </summary>
        [Column("DocEntry")]
        public int DocEntry { get; set; }
        /// <summary>
        /// The work order position line number.
        /// </summary>
        [Column("LineNumber")]
        public int LineNumber { get; set; }

        /// <summary>
        /// PositionClosed is an int, not a bool, so callers must decide which stored numbers count
        /// as closed.
        /// </summary>
        [Column("PositionClosed")]
        public int PositionClosed { get; set; }

        [Column("EndDate")]
        public DateTime? EndDate { get; set; }

        [Column("WORKTIME")]
        [Precision(19, 6)]
        public decimal? WorkTime { get; set; }

        [Column("PLANNEDTIME")]
        [Precision(19, 6)]
        public decimal? PlannedTime { get; set; }

        [Column("QuantityProduced")]
        [Precision(19, 6)]
        public decimal? QuantityProduced { get; set; }

        [Column("QuantityWhsUnit")]
        [Precision(19, 6)]
        public decimal? QuantityWhsUnit { get; set; }
    }
}
