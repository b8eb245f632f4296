/*
 * Maps BEAS_FTAPL_WKZ rows, each holding one ToolCode under a four-part key whose first three
 * columns have the same names as the BEAS_FTAPL key, with ToolPositionId added.
 */
namespace BeasBusiness.Models.WorkOrder.WorkOrderOperation;

using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using global::System.ComponentModel.DataAnnotations;
using global::System.ComponentModel.DataAnnotations.Schema;

[Table("BEAS_FTAPL_WKZ")]
[PrimaryKey(nameof(DocEntry), nameof(LineNumber), nameof(PosId), nameof(ToolPositionId))]
[Auditable("WorkOrderOperationTool", Category = "Transaction")]
[NoPermissionResource("Covered by 'work-orders'")]
internal class WorkOrderOperationToolDB
{
    /// <summary>
    /// Column Order sets the column positions, and [PrimaryKey] sets the key order; both give the
    /// same sequence.
    /// </summary>
    [Key, Column("BELNR_ID", Order = 0)]
    public int DocEntry { get; set; }

    [Key, Column("BELPOS_ID", Order = 1)]
    public int LineNumber { get; set; }

    [Key, Column("POS_ID", Order = 2)]
    public int PosId { get; set; }

    [Key, Column("WKZPOS_ID", Order = 3)]
    public int ToolPositionId { get; set; }

    [Column("WKZ_ID")]
    [StringLength(20)]
    public string? ToolCode { get; set; }
}
