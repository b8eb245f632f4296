using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.WorkOrder.WorkOrderPool;

/// <summary>
/// Row of BEAS_FTPOOL. Composite key: one row per scheduled operation
/// per resource within the capacity pool.
/// </summary>
// See ProductionCalendarEntryDB for the rationale behind [NotAuditable].
[Microsoft.EntityFrameworkCore.PrimaryKey(nameof(ResourceId), nameof(PoolId), nameof(DocEntry), nameof(LineNumber), nameof(PosId))]
[Table("BEAS_FTPOOL")]
[NoPermissionResource("Covered by 'work-order-positions'")]
[NotAuditable("Scheduling output; rewritten wholesale on every capacity run and removed set-based with the position, whose own delete is audited")]
internal class WorkOrderPoolDB
{
    /// <summary>Resource group (APLATZ_Id). TEXT NOT NULL; ~210 distinct live groups. No FTAPLATZ master, so no FK.</summary>
    [Column("APLATZ_ID")]
    [StringLength(20)]
    public required string ResourceId { get; set; }

    /// <summary>Pool (capacity category) this scheduled operation occupies.</summary>
    [Column("POOL_ID")]
    public int PoolId { get; set; }

    /// <summary>Production order (FTAPP) this operation belongs to.</summary>
    [Column("BELNR_ID")]
    public int DocEntry { get; set; }

    /// <summary>Line number within the production order.</summary>
    [Column("BELPOS_ID")]
    public int LineNumber { get; set; }

    /// <summary>Operation (FTTPL position) id. Last key part because the same operation is scheduled for several resources.</summary>
    [Column("POS_ID")]
    public int PosId { get; set; }

    /// <summary>Operation description.</summary>
    [Column("BEZ")]
    [StringLength(255)]
    public string? Description { get; set; }

    /// <summary>Scheduled start. Null on 373 of 9,171 live rows because BEAS_FTPLANUNG holds no row for that position; no live row has start set with end null.</summary>
    [Column("VON")]
    public DateTime? StartDate { get; set; }

    /// <summary>Scheduled end. Null on the same 373 rows as <see cref="StartDate"/>.</summary>
    [Column("BIS")]
    public DateTime? EndDate { get; set; }

    /// <summary>SAP letter Y/N, 'N' everywhere live. Closed by the backend, not by us.</summary>
    [Column("VERF")]
    [StringLength(1)]
    public string? Available { get; set; }

    /// <summary>Time hours. Real calendar hours (BIS - VON), NOT the capacity-adjusted figure the old APS computed. SAP writes ZEIT = ZEIT2_Original.</summary>
    [Column("ZEIT")]
    [Precision(19, 6)]
    public decimal? TimeHours { get; set; }
}
