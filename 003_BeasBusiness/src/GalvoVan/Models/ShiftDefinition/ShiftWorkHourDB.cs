using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ShiftDefinition;

/// <summary>
/// Database model for a shift-model work-hours child row (BEAS_RGLARBZEIT). Each row is one
/// day template used by the shift, keyed by (TAGMUSTER_ID, SCHICHT_ID).
/// </summary>
[NoPermissionResource("Covered by 'shift-definitions'")]
[Table("BEAS_RGLARBZEIT")]
[PrimaryKey(nameof(TagmusterId), nameof(SchichtId))]
[Auditable(name: "ShiftWorkHour", Category = "Attendance")]
class ShiftWorkHourDB
{
    /// <summary>
    /// Day-Template identifier (TAGMUSTER_ID) — part of the primary key.
    /// </summary>
    [Column("TAGMUSTER_ID"), StringLength(20)]
    public string? TagmusterId { get; set; }

    /// <summary>
    /// Shift identifier (SCHICHT_ID) — part of the primary key; references BEAS_RGLARBZEIT_HEADER.
    /// </summary>
    [Column("SCHICHT_ID"), StringLength(20)]
    public string? SchichtId { get; set; }

    /// <summary>
    /// Planned start (ANF_VON) — time part; NULL = not planned.
    /// </summary>
    [Column("ANF_VON")]
    public DateTime? AnfVon { get; set; }

    /// <summary>
    /// Planned end of shift start window (ANF_BIS) — time part; NULL = not planned.
    /// </summary>
    [Column("ANF_BIS")]
    public DateTime? AnfBis { get; set; }

    /// <summary>
    /// Break 1 start (PAUSE1_VON) — time part; NULL = not planned.
    /// </summary>
    [Column("PAUSE1_VON")]
    public DateTime? Pause1Von { get; set; }

    /// <summary>
    /// Break 1 end (PAUSE1_BIS) — time part; NULL = not planned.
    /// </summary>
    [Column("PAUSE1_BIS")]
    public DateTime? Pause1Bis { get; set; }

    /// <summary>
    /// Break 2 start (PAUSE2_VON) — time part; NULL = not planned.
    /// </summary>
    [Column("PAUSE2_VON")]
    public DateTime? Pause2Von { get; set; }

    /// <summary>
    /// Break 2 end (PAUSE2_BIS) — time part; NULL = not planned.
    /// </summary>
    [Column("PAUSE2_BIS")]
    public DateTime? Pause2Bis { get; set; }

    /// <summary>
    /// Break 3 start (PAUSE3_VON) — time part; NULL = not planned.
    /// </summary>
    [Column("PAUSE3_VON")]
    public DateTime? Pause3Von { get; set; }

    /// <summary>
    /// Break 3 end (PAUSE3_BIS) — time part; NULL = not planned.
    /// </summary>
    [Column("PAUSE3_BIS")]
    public DateTime? Pause3Bis { get; set; }

    /// <summary>
    /// Planned end-of-shift start window from (ENDE_VON) — time part; NULL = not planned.
    /// </summary>
    [Column("ENDE_VON")]
    public DateTime? EndeVon { get; set; }

    /// <summary>
    /// Planned end-of-shift window end (ENDE_BIS) — time part; NULL = not planned.
    /// </summary>
    [Column("ENDE_BIS")]
    public DateTime? EndeBis { get; set; }

    /// <summary>
    /// Daily hours (TAG_STD) — time part.
    /// </summary>
    [Column("TAG_STD")]
    public DateTime? TagStd { get; set; }

    /// <summary>
    /// Daily hours 2 (TAG_STD2) — time part.
    /// </summary>
    [Column("TAG_STD2")]
    public DateTime? TagStd2 { get; set; }

    /// <summary>
    /// Daily hours 3 (TAG_STD3) — time part.
    /// </summary>
    [Column("TAG_STD3")]
    public DateTime? TagStd3 { get; set; }

    /// <summary>
    /// Wage type (WAGETYPE).
    /// </summary>
    [Column("WAGETYPE"), StringLength(20)]
    public string? Wagetype { get; set; }

    /// <summary>
    /// Creation timestamp (ERFTSTAMP).
    /// </summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>
    /// Created by user (ERFUSER).
    /// </summary>
    [Column("ERFUSER"), StringLength(25)]
    public string? CreatedUser { get; set; }

    /// <summary>
    /// Modification timestamp (ANDTSTAMP).
    /// </summary>
    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    /// <summary>
    /// Modified by user (ANDUSER).
    /// </summary>
    [Column("ANDUSER"), StringLength(25)]
    public string? ModifiedUser { get; set; }
}
