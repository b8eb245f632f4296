using System.ComponentModel.DataAnnotations.Schema;
using GalvoVan.Models.Audit;
using GalvoVan.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Models.WorkOrder.WorkOrderAllocation;

/// <summary>
/// Keyless, so rows cannot be updated one by one; they are deleted as a set together with their
/// position.
/// </summary>
[Keyless]
[NotAuditable("Keyless cascade child (demand allocations); removed set-based with the position, whose own delete is audited")]
[Table("BRILETRO_FTZUORDNUNG")]
[NoPermissionResource("Covered by 'work-order-positions'")]
internal class WorkOrderAllocationDB
{
    [Column("BELNR_ID")]
    public int DocEntry { get; set; }
    [Column("BELPOS_ID")]
    public int LineNumber { get; set; }
}
