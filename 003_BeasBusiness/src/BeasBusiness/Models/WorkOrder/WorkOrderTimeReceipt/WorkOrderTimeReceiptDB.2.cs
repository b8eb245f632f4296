/*
 * Maps rows of table BEAS_FTSTMP, one time stamping each, keyed by ReceiptId and holding document,
 * line, position, person and resource columns plus a start time, and is kept out of auditing with
 * no permission resource of its own.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;

[Table("BEAS_FTSTMP")]
[PrimaryKey(nameof(ReceiptId))]
[NotAuditable("Append-only time stampings, high volume")]
[NoPermissionResource("Covered by 'work-orders'")]
internal class WorkOrderTimeReceiptDB
{
    /// <summary>
    /// Both [Key] and [PrimaryKey] name this one column.
    /// </summary>
    [Key]
    [Column("BUCHNR_ID")]
    public double ReceiptId { get; set; }

    [Column("BELNR_ID")]
    public int DocEntry { get; set; }

    [Column("BELPOS_ID")]
    public int LineNumber { get; set; }

    [Column("POS_ID")]
    public int PosId { get; set; }

    [Column("PERS_ID")]
    [StringLength(20)]
    public string? PersId { get; set; }

    [Column("APLATZ_ID")]
    [StringLength(20)]
    public string? ResourceId { get; set; }

    [Column("AB")]
    public DateTime? StartDate { get; set; }
}
