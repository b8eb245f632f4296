/*
 * Maps one routing status row for Entity Framework Core, keyed by three integer columns. It links
 * the row to a work order position through the first two of those columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Views.WorkOrderRoutingStatus
{
    /// <summary>
    /// This attribute sets the key order as DocEntry, LineNumber, LineNumber2.
    /// </summary>
    [PrimaryKey(nameof(DocEntry), nameof(LineNumber), nameof(LineNumber2))]
    class WorkOrderRoutingStatusDB
    {
        [Key]
        [Column("DocEntry")]
        public int DocEntry { get; set; }

        [Key]
        [Column("LineNumber")]
        public int LineNumber { get; set; }

        [Key]
        [Column("LineNumber2")]
        public int LineNumber2 { get; set; }

        [Column("PositionType")]
        [StringLength(50)]
        public string? PositionType { get; set; }

        /// <summary>
        /// InWork and Closed are plain ints, not bools.
        /// </summary>
        [Column("InWork")]
        public int InWork { get; set; }

        [Column("Closed")]
        public int Closed { get; set; }

        /// <summary>
        /// The relation is built on DocEntry and LineNumber together, so LineNumber2 takes no part
        /// in reaching Position.
        /// </summary>
        [ForeignKey(nameof(DocEntry) + "," + nameof(LineNumber))]
        public virtual WorkOrderPositionDB? Position { get; set; }
    }
}
