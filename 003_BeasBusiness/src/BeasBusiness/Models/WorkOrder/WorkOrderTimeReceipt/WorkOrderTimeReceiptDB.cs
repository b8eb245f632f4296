/*
 * Maps a narrow view of time stampings in BEAS_FTSTMP, keyed by a floating-point booking number.
 * Each stamping is tied to a work order document, line and position, plus the person and the
 * resource. The AB column is read here as StartDate, while WorkOrderTimeStampDB maps the same
 * column as ClosedAt.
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
    public string PersId { get; set; }

    [Column("APLATZ_ID")]
    [StringLength(20)]
    public string ResourceId { get; set; }
    [Column("AB")]
    public DateTime? StartDate { get; set; }
}
