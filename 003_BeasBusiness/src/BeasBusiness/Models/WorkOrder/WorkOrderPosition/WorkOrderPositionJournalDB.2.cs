/*
 * Reads the accounting lines written for a work order position from a table without a key, so EF
 * Core can query these rows but cannot track or update them. Lines are matched to their position
 * by DocEntry and LineNumber, and any number of lines may share that pair.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition
{

    /// <summary>
    /// One accounting line produced for a work order position (keyless view over
    /// BEAS_FTPOS_SCHEMA_JOURNAL).
    /// </summary>
    [Keyless]
    [Table("BEAS_FTPOS_SCHEMA_JOURNAL")]
    [NoPermissionResource("Covered by 'work-orders'")]
    [NotAuditable("Read-only GL posting output; written by the BEAS calculation engine, not this service")]
    internal class WorkOrderPositionJournalDB
    {
        /// <summary>Work order (BELNR_ID).</summary>
        [Column("BELNR_ID")]
        public int DocEntry { get; set; }

        /// <summary>Position (BELPOS_ID).</summary>
        [Column("BELPOS_ID")]
        public int LineNumber { get; set; }

        [Column("Account")]
        [StringLength(15)]
        public string? Account { get; set; }

        /// <summary>
        /// A nullable integer here, while WorkOrderPositionJournalDto exposes Wip as a non-nullable
        /// bool.
        /// </summary>
        [Column("WIP")]
        public int? Wip { get; set; }

        [Column("Amount")]
        [Precision(19, 6)]
        public decimal? Amount { get; set; }
    }
}
