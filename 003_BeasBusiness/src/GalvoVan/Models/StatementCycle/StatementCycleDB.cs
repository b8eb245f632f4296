/*
 * Maps statement cycles keyed by a code of up to 20 characters. Each row holds a current-cycle
 * flag, a statement month, four cost rates, a fiscal-year start, cost-centre and distribution
 * settings, a branch, three account codes and a WIP start month. The DTO copies every field
 * one-to-one under the same English names but without any attribute, so length and precision
 * limits live only on the entity. The trailing comments give the underlying column name of each
 * property, because the property names are translations rather than the column names.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.StatementCycle
{
    /// <summary>
    /// Registered as a read-only permission resource while still carrying an audit name and
    /// category.
    /// </summary>
    [PermissionResource("statement-cycles", Category = "Business Performance", Module = "Lookups", ReadOnly = true)]
    [Auditable("StatementCycle", Category = "BusinessPerformance")]
    [Table("BEAS_ABRBEREICH")]
    [PrimaryKey(nameof(Code))]
    internal class StatementCycleDB
    {
        [Key]
        [Column("ABR_ID")]
        [StringLength(20)]
        public required string Code { get; set; }       // ABR_ID

        [Column("BEZEICHNUNG")]
        [StringLength(255)]
        public string? Description { get; set; }        // BEZEICHNUNG

        /// <summary>
        /// The current-cycle flag stays a one-character string in both the entity and the DTO,
        /// unlike the bool mapping used for flags elsewhere.
        /// </summary>
        [Column("AKTUELL")]
        [StringLength(1)]
        public string? Current { get; set; }            // AKTUELL

        /// <summary>
        /// Stored as a full nullable DateTime even though it names a month.
        /// </summary>
        [Column("ABRMONAT")]
        public DateTime? StatementMonth { get; set; }   // ABRMONAT

        /// <summary>
        /// Precision 19,6 allows 13 integer digits and 6 decimal places. A value such as 0.1234567
        /// cannot be stored exactly. The same precision applies to all four cost columns.
        /// </summary>
        [Column("KALK_ZINS")]
        [Precision(19, 6)]
        public decimal? CalculatedInterest { get; set; }         // KALK_ZINS

        [Column("RAUM_KOSTEN")]
        [Precision(19, 6)]
        public decimal? SpaceCost { get; set; }         // RAUM_KOSTEN

        [Column("STROM_KOSTEN")]
        [Precision(19, 6)]
        public decimal? EnergyCost { get; set; }        // STROM_KOSTEN

        [Column("WASSER_KOSTEN")]
        [Precision(19, 6)]
        public decimal? WaterCost { get; set; }         // WASSER_KOSTEN

        [Column("BEGINN_GESCHJAHR")]
        public DateTime? FiscalYearStart { get; set; }  // BEGINN_GESCHJAHR

        [Column("KSTGRP_ID")]
        [StringLength(20)]
        public string? CostCenterGroupId { get; set; }                 // KSTGRP_ID

        [Column("VERTKEY_AUTO")]
        [StringLength(1)]
        public string? AutoDistributionKey { get; set; }          // VERTKEY_AUTO

        /// <summary>
        /// Maps the BPLId column under the name BranchId. The attendance entity maps the same
        /// column name as BplId.
        /// </summary>
        [Column("BPLId")]
        public int? BranchId { get; set; }                // BPLId

        [Column("ABSORPT_COST_VERTEIL")]
        [StringLength(1)]
        public string? AbsorptionCostDistribution { get; set; }// ABSORPT_COST_VERTEIL

        /// <summary>
        /// Three account code columns, each up to 15 characters, distinguished only by their
        /// suffix.
        /// </summary>
        [Column("ACCTCODE_CC")]
        [StringLength(15)]
        public string? AccountCodeCC { get; set; }

        [Column("ACCTCODE_CTA")]
        [StringLength(15)]
        public string? AccountCodeCTA { get; set; }

        [Column("ACCTCODE_SCRA")]
        [StringLength(15)]
        public string? AccountCodeScrap { get; set; }

        /// <summary>
        /// An integer, not a date, unlike StatementMonth and FiscalYearStart.
        /// </summary>
        [Column("WIP_INIT_MONAT")]
        public int? WipInitMonth { get; set; }          // WIP_INIT_MONAT

        // Optional Meta-Felder
        [Column("ERFTSTAMP")]
        public DateTime? CreatedTimestamp { get; set; } // ERFTSTAMP

        [Column("ERFUSER")]
        [StringLength(25)]
        public string? CreatedUser { get; set; }        // ERFUSER

        [Column("ANDTSTAMP")]
        public DateTime? ModifiedTimestamp { get; set; } // ANDTSTAMP

        [Column("ANDUSER")]
        [StringLength(25)]
        public string? ModifiedUser { get; set; }       // ANDUSER
    }

    /// <summary>
    /// Field-for-field copy of StatementCycleDB with no validation attributes.
    /// </summary>
    public class StatementCycleDto
    {
        public required string Code { get; set; }       // ABR_ID
        public string? Description { get; set; }        // BEZEICHNUNG
        public string? Current { get; set; }            // AKTUELL
        public DateTime? StatementMonth { get; set; }   // ABRMONAT
        public decimal? CalculatedInterest { get; set; }         // KALK_ZINS
        public decimal? SpaceCost { get; set; }         // RAUM_KOSTEN
        public decimal? EnergyCost { get; set; }        // STROM_KOSTEN
        public decimal? WaterCost { get; set; }         // WASSER_KOSTEN
        public DateTime? FiscalYearStart { get; set; }  // BEGINN_GESCHJAHR
        public string? CostCenterGroupId { get; set; }                 // KSTGRP_ID
        public string? AutoDistributionKey { get; set; }          // VERTKEY_AUTO
        public int? BranchId { get; set; }                // BPLId
        public string? AbsorptionCostDistribution { get; set; } // ABSORPT_COST_VERTEIL
        public string? AccountCodeCC { get; set; }
        public string? AccountCodeCTA { get; set; }
        public string? AccountCodeScrap { get; set; }
        public int? WipInitMonth { get; set; }          // WIP_INIT_MONAT

        // Optional Meta-Felder
        public DateTime? CreatedTimestamp { get; set; } // ERFTSTAMP
        public string? CreatedUser { get; set; }        // ERFUSER
        public DateTime? ModifiedTimestamp { get; set; } // ANDTSTAMP
        public string? ModifiedUser { get; set; }       // ANDUSER
    }
}
