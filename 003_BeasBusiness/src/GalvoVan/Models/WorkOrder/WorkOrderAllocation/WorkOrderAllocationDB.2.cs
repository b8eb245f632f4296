/*
 * Keyless mapping of BEAS_FTZUORDNUNG rows that carry only a document and a line number; because
 * it is keyless, EF Core can read these rows but never tracks them for change-based update or
 * delete.
 */
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.WorkOrder.WorkOrderAllocation;

[Keyless]
[NotAuditable("Keyless cascade child (demand allocations); removed set-based with the position, whose own delete is audited")]
[Table("BEAS_FTZUORDNUNG")]
[NoPermissionResource("Covered by 'work-order-positions'")]
internal class WorkOrderAllocationDB
{
    [Column("BELNR_ID")]
    public int DocEntry { get; set; }
    [Column("BELPOS_ID")]
    public int LineNumber { get; set; }
}
