/*
 * Maps the parallel-plan link table BEAS_QSARTIKELSUB, which ties a parent plan (item code and
 * customer ID) to a sub plan (sub item code and sub customer ID). All four values form the key, so
 * one parent can link to many sub plans, but each exact pair of parent and sub plan can appear
 * only once.
 */
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.QcInspectionPlan;

[Table("BEAS_QSARTIKELSUB")]
[PrimaryKey(nameof(ItemCode), nameof(CustomerId), nameof(SubItemCode), nameof(SubCustomerId))]
[Auditable("QcInspectionPlanParallelPlan", Category = "QualityControl")]
[NoPermissionResource("Covered by 'qc-inspection-plans'")]
internal class QcInspectionPlanParallelPlanDB
{
    [Column("ItemCode")]
    public required string ItemCode { get; set; }

    [Column("KND_ID")]
    public required string CustomerId { get; set; }

    /// <summary>
    /// SubItemCode and SubCustomerId name the linked plan. Changing either value creates a
    /// different key, not an update of the existing row.
    /// </summary>
    [Column("SubItemCode")]
    public required string SubItemCode { get; set; }

    [Column("SubKnd_Id")]
    public required string SubCustomerId { get; set; }

    [Column("DESCRIPTION")]
    public string? Description { get; set; }

    [Column("FromDate")]
    public DateTime? FromDate { get; set; }

    [Column("ToDate")]
    public DateTime? ToDate { get; set; }

    [Column("CardCode")]
    public string? CardCode { get; set; }

    [Column("RuleId")]
    public string? RuleId { get; set; }

    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER")]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    public string? ModifiedUser { get; set; }
}
