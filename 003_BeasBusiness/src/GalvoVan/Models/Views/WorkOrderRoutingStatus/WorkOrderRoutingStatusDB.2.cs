/*
 * Maps a work-order routing status row, keyed by document entry, line number and a second line
 * number. The row holds a position type, InWork and Closed indicators, and a navigation to the
 * owning work order position.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Views.WorkOrderRoutingStatus
{
    /// <summary>
    /// The position foreign key uses only the first two key parts, so several routing rows can
    /// refer to one position.
    /// </summary>
    [PrimaryKey(nameof(DocEntry), nameof(LineNumber), nameof(LineNumber2))]
    internal class WorkOrderRoutingStatusDB
    {
        [Column("DocEntry")]
        [Key]
        public int DocEntry { get; set; }

        [Column("LineNumber")]
        [Key]
        public int LineNumber { get; set; }

        [Column("LineNumber2")]
        [Key]
        public int LineNumber2 { get; set; }

        [Column("PositionType"), StringLength(50)]
        public string? PositionType { get; set; }

        /// <summary>
        /// InWork and Closed are ints rather than bools; this class attaches no meaning to their
        /// values.
        /// </summary>
        [Column("InWork")]
        public int InWork { get; set; }

        [Column("Closed")]
        public int Closed { get; set; }

        // Navigation property
        [ForeignKey("DocEntry,LineNumber")]
        public virtual WorkOrderPositionDB? Position { get; set; }
    }
}
