/*
 * Maps read-only rows of table OFPR through EF Core, keyed by AbsEntry. Each row is a period with
 * a code, a one-character status, and separate from/to bounds for posting, due and tax dates.
 * Every bound is nullable, so range checks against it must decide how a missing end is treated.
 * The attributes keep it out of auditing and out of the permission resources.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.PostingPeriod;

[Table("OFPR")]
[PrimaryKey(nameof(AbsoluteEntry))]
[NotAuditable("SAP reference data — read-only.")]
[NoPermissionResource("Read-only guard consulted before postings; carries no data of its own")]
internal class PostingPeriodDB
{
    [Key]
    [Column("AbsEntry")]
    public int AbsoluteEntry { get; set; }

    [Column("Code")]
    [StringLength(20)]
    public string? Code { get; set; }

    /// <summary>
    /// The status is kept as the raw single-character string, not converted to an enum.
    /// </summary>
    [Column("PeriodStat")]
    [StringLength(1)]
    public string? PeriodStatus { get; set; }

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
