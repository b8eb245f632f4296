/*
 * Read-only EF Core mapping of the OFPR posting-period table. Each period carries a one-character
 * status and three date ranges, for posting, due and tax dates, which callers can compare against
 * before posting.
 */
using BeasBusiness.Models.Audit;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.PostingPeriod
{
    [Table("OFPR")]
    [PrimaryKey(nameof(AbsoluteEntry))]
    [NotAuditable("SAP reference data — read-only.")]
    [BeasBusiness.Models.Permission.NoPermissionResource("Read-only guard consulted before postings; carries no data of its own")]
    internal class PostingPeriodDB
    {
        /// <summary>
        /// Key and the class-level PrimaryKey both name AbsoluteEntry, so the key is this single
        /// column.
        /// </summary>
        [Key]
        [Column("AbsEntry")]
        public int AbsoluteEntry { get; set; }

        [Column("Code")]
        [StringLength(20)]
        public string? Code { get; set; }

        /// <summary>
        /// The status letter is stored as it is, and its values are not interpreted here.
        /// </summary>
        [Column("PeriodStat")]
        [StringLength(1)]
        public string? PeriodStatus { get; set; }

        /// <summary>
        /// Each From/To pair is nullable, and no ordering between the two ends is enforced here.
        /// </summary>
        [Column("F_RefDate")]
        public DateTime? PostingDateFrom { get; set; }

        [Column("T_RefDate")]
        public DateTime? PostingDateTo { get; set; }

        [Column("F_DueDate")]
        public DateTime? DueDateFrom { get; set; }

        [Column("T_DueDate")]
        public DateTime? DueDateTo { get; set; }

        [Column("F_TaxDate")]
        public DateTime? TaxDateFrom { get; set; }

        [Column("T_TaxDate")]
        public DateTime? TaxDateTo { get; set; }
    }
}
