using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.WorkOrder.WorkOrderPlanningLink;

/// <summary>
/// Row of BEAS_FTPLANUNG_LINK. Singular name matches the real table.
/// The SAP query semantic (linkType filter + subquery on the data hub) is NOT in the spec: the old-APS test keeps it,
/// the standalone world does not reinvent it. The column set and key for EF are from live DDL.
/// </summary>
// See ProductionCalendarEntryDB for the rationale behind [NotAuditable].
[Microsoft.EntityFrameworkCore.PrimaryKey(nameof(PlanningId), nameof(FromNumber), nameof(ToNumber))]
[Table("BEAS_FTPLANUNG_LINK")]
[NoPermissionResource("Covered by 'work-order-positions'")]
[NotAuditable("Scheduling output; rewritten wholesale on every capacity run and removed set-based with the position, whose own delete is audited")]
internal class WorkOrderPlanningLinkDB
{
    /// <summary>Planning group (APLANNG_Id).</summary>
    [Column("PLANNING_ID")]
    [StringLength(20)]
    public required string PlanningId { get; set; }

    /// <summary>Predecessor node natural key. Joins to WorkOrderPlanningDB.Number; together with PlanningId it is unique in that table (verified in an earlier investigation).</summary>
    [Column("VON_NUMMER")]
    [StringLength(30)]
    public required string FromNumber { get; set; }

    /// <summary>Successor node natural key.</summary>
    [Column("ZU_NUMMER")]
    [StringLength(30)]
    public required string ToNumber { get; set; }

    /// <summary>Production order. Verified (9,064 live rows): not part of the node key and not a period barrier.</summary>
    [Column("BELNR_ID")]
    public int DocEntry { get; set; }

    /// <summary>Successor line number within the production order.</summary>
    [Column("BELPOS_ID")]
    public int LineNumber { get; set; }

    /// <summary>Link type: 'A' plain end-start successor, 'M' mixer chain, 'S' internal coupling. Only 'M' drives diagram anchoring (test 05).</summary>
    [Column("LINKTYP")]
    [StringLength(1)]
    public string? LinkType { get; set; }
}
