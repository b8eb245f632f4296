/*
 * Maps rows of BEAS_FTPRIOR, keyed by the string PRIOR_ID, to an EF Core entity. The permission
 * attribute passes ReadOnly = true for the "priorities" resource.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Priority
{
    /// <summary>
    /// Database entity for the BEAS_FTPRIOR (Priority) table.
    /// </summary>
    [Table("BEAS_FTPRIOR")]
    [PrimaryKey(nameof(PriorityId))]
    [PermissionResource("priorities", Category = "Master Data", Module = "Lookups", ReadOnly = true)]
    [Auditable("Priority", Category = "MasterData")]
    internal class PriorityDB
    {
        /// <summary>
        /// Shared as an internal constant so that the key's StringLength and any other code in the
        /// assembly use the same 20-character limit.
        /// </summary>
        internal const int PriorityIdMaxLength = 20;

        [Key]
        [Column("PRIOR_ID")]
        [StringLength(PriorityIdMaxLength)]
        public required string PriorityId { get; set; }

        [Column("UserText")]
        [StringLength(100)]
        public string? Description { get; set; }

        /// <summary>
        /// Both percentages are non-nullable decimals, so their columns must hold a value. EF Core
        /// cannot place a NULL into a decimal property and fails when it reads such a row.
        /// </summary>
        [Column("AUSLASTPZ")]
        public decimal CapacityUtilizationPercent { get; set; }

        [Column("UEBERGANGSZEITPZ")]
        public decimal TransitionTimePercent { get; set; }

        [Column("POOLFAKTOR")]
        public int? PoolFactor { get; set; }

        [Column("SOFORTAUFTRAG")]
        [StringLength(1)]
        public string? ImmediateOrder { get; set; }

        [Column("ERFTSTAMP")]
        public DateTime? CreatedTimestamp { get; set; }

        [Column("ERFUSER")]
        [StringLength(25)]
        public string? CreatedUser { get; set; }

        [Column("ANDTSTAMP")]
        public DateTime? ModifiedTimestamp { get; set; }

        [Column("ANDUSER")]
        [StringLength(25)]
        public string? ModifiedUser { get; set; }
    }
}
