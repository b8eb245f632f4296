/*
 * Maps BEAS_ABRBEREICH keyed by ABR_ID. Its permission resource is read-only, yet the entity is
 * still marked auditable under BusinessPerformance. Beyond the key, every column is nullable.
 * These columns hold a description, a one-character current flag, and month and fiscal-year
 * values. They also hold four cost amounts, cost-center, branch and account-code references, and
 * the four created and modified audit columns.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.StatementCycle
{
    [PermissionResource("statement-cycles", Category = "Master Data", Module = "Lookups", ReadOnly = true)]
    [Table("BEAS_ABRBEREICH")]
    [PrimaryKey(nameof(Code))]
    [Auditable("StatementCycle", Category = "BusinessPerformance")]
    internal class StatementCycleDB
    {
        [Key, Column("ABR_ID"), StringLength(20)]
        public required string Code { get; set; }

        [Column("BEZEICHNUNG"), StringLength(255)]
        public string? Description { get; set; }

        /// <summary>
        /// AKTUELL is a single-character flag, and the values it takes are not defined in this
        /// class.
        /// </summary>
        [Column("AKTUELL"), StringLength(1)]
        public string? Current { get; set; }

        /// <summary>
        /// StatementMonth is a full DateTime, while WipInitMonth further down is an int.
        /// </summary>
        [Column("ABRMONAT")]
        public DateTime? StatementMonth { get; set; }

        /// <summary>
        /// Precision(19, 6) allows 13 digits before the decimal point and 6 after, for example
        /// 1234567890123.123456. The same precision applies to each of the four cost columns.
        /// </summary>
        [Column("KALK_ZINS"), Precision(19, 6)]
        public decimal? CalculatedInterest { get; set; }

        [Column("RAUM_KOSTEN"), Precision(19, 6)]
        public decimal? SpaceCost { get; set; }

        [Column("STROM_KOSTEN"), Precision(19, 6)]
        public decimal? EnergyCost { get; set; }

        [Column("WASSER_KOSTEN"), Precision(19, 6)]
        public decimal? WaterCost { get; set; }

        [Column("BEGINN_GESCHJAHR")]
        public DateTime? FiscalYearStart { get; set; }

        [Column("KSTGRP_ID"), StringLength(20)]
        public string? CostCenterGroupId { get; set; }

        [Column("VERTKEY_AUTO"), StringLength(1)]
        public string? AutoDistributionKey { get; set; }

        /// <summary>
        /// BranchId maps column BPLId, the same column name that AttendanceTimeDB exposes as BplId.
        /// </summary>
        [Column("BPLId")]
        public int? BranchId { get; set; }

        [Column("ABSORPT_COST_VERTEIL"), StringLength(1)]
        public string? AbsorptionCostDistribution { get; set; }

        [Column("ACCTCODE_CC"), StringLength(15)]
        public string? AccountCodeCC { get; set; }

        [Column("ACCTCODE_CTA"), StringLength(15)]
        public string? AccountCodeCTA { get; set; }

        [Column("ACCTCODE_SCRA"), StringLength(15)]
        public string? AccountCodeScrap { get; set; }

        [Column("WIP_INIT_MONAT")]
        public int? WipInitMonth { get; set; }

        [Column("ERFTSTAMP")]
        public DateTime? CreatedTimestamp { get; set; }

        [Column("ERFUSER"), StringLength(25)]
        public string? CreatedUser { get; set; }

        [Column("ANDTSTAMP")]
        public DateTime? ModifiedTimestamp { get; set; }

        [Column("ANDUSER"), StringLength(25)]
        public string? ModifiedUser { get; set; }
    }
}
