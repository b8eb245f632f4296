using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.WorkOrder.WorkOrderAllocation;

/// <summary>
/// Demand allocation row (BEAS_FTZUORDNUNG): maps a work-order position to the BOM position
/// it came from.
/// </summary>
[Table("BEAS_FTZUORDNUNG")]
[Keyless]
[NotAuditable("Keyless cascade child (demand allocations); removed set-based with the position, whose own delete is audited")]
[NoPermissionResource("Covered by 'work-order-positions'")]
internal class WorkOrderAllocationDB
{
    /// <summary>
    /// The entity is keyless, so EF Core does not track these rows and they cannot be updated
    /// through change tracking. RunningNumber is an ordinary column here, not a key.
    /// </summary>
    [Column("LFDNR")]
    public int RunningNumber { get; set; }

    /// <summary>
    /// The nullable DocEntry, LineNumber and BomPositionId mean a row may lack its work-order or
    /// BOM side, so joins on these columns must allow null.
    /// </summary>
    [Column("BELNR_ID")]
    public int? DocEntry { get; set; }

    [Column("BELPOS_ID")]
    public int? LineNumber { get; set; }

    [Column("POS_ID")]
    public int? BomPositionId { get; set; }

    /// <summary>
    /// The base document and line are non-nullable, so every row carries both values.
    /// </summary>
    [Column("BASEDOCENTRY")]
    public int BaseDocEntry { get; set; }

    [Column("BaseLine")]
    public int BaseLine { get; set; }

    /// <summary>
    /// Displayed BOM material number.
    /// </summary>
    [Column("From_ItemCode")]
    [StringLength(50)]
    public string? FromItemCode { get; set; }

    /// <summary>
    /// Displayed BOM material name.
    /// </summary>
    [Column("FROM_ITEM")]
    [StringLength(50)]
    public string? FromItem { get; set; }

    /// <summary>
    /// Effective material number once the work-order position has been replaced.
    /// </summary>
    [Column("To_ItemCode")]
    [StringLength(50)]
    public string? ToItemCode { get; set; }

    /// <summary>
    /// Effective material name associated with To_ItemCode.
    /// </summary>
    [Column("TO_ITEM")]
    [StringLength(50)]
    public string? ToItem { get; set; }
}
