/*
 * Maps the keyless table BEAS_FTPOS_SCHEMA_JOURNAL for Entity Framework Core. Each row links a
 * position key and calculation ids to an account, a WIP marker and an amount. Because the entity
 * is Keyless, EF Core never tracks it, so it is only queried.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition
{
    [Keyless]
    [Table("BEAS_FTPOS_SCHEMA_JOURNAL")]
    [NoPermissionResource("Covered by 'work-orders'")]
    [NotAuditable("Read-only GL posting output; written by the BEAS calculation engine, not this service")]
    class WorkOrderPositionJournalDB
    {
        [Column("BELNR_ID")]
        public int DocEntry { get; set; }

        [Column("BELPOS_ID")]
        public int LineNumber { get; set; }

        [Column("CALC_HEADER_ID")]
        public int CalcHeaderId { get; set; }

        [Column("CALCNR_ID")]
        public int CalcNrId { get; set; }

        [Column("Account")]
        [StringLength(15)]
        public string? Account { get; set; }

        /// <summary>
        /// The journal DTO exposes Wip as a bool, so mapping must turn null and each stored number
        /// into true or false.
        /// </summary>
        [Column("WIP")]
        public int? Wip { get; set; }

        [Column("Amount")]
        [Precision(19, 6)]
        public decimal? Amount { get; set; }
    }
}
