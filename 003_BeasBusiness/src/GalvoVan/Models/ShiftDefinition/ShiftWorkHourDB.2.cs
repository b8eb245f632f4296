/*
 * Maps the work-hour child rows of a shift, one row per day-template and shift pair, with paired
 * Von/Bis time columns and TagStd values stored as date-time columns. The two string key parts
 * together identify a row. The same day template can therefore recur across shifts but only once
 * within a shift, which matches the duplicate check in ShiftDefinitionDomain.Validate. Changes to
 * these rows are audited under the Attendance category.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.ShiftDefinition;

/// <summary>
/// <c>BEAS_RGLARBZEIT</c> — work-hour child rows attached to a shift.
/// Composite PK is <c>TAGMUSTER_ID</c> (the day template) and
/// <c>SCHICHT_ID</c> (the parent shift).
/// </summary>
[PrimaryKey(nameof(TagmusterId), nameof(SchichtId))]
[Table("BEAS_RGLARBZEIT")]
[Auditable("ShiftWorkHour", Category = "Attendance")]
[NoPermissionResource("Covered by 'shift-definitions'")]
internal class ShiftWorkHourDB
{
    [Column("TAGMUSTER_ID")]
    [StringLength(20)]
    public string? TagmusterId { get; set; }

    [Column("SCHICHT_ID")]
    [StringLength(20)]
    public string? SchichtId { get; set; }

    /// <summary>
    /// Every time value here is a nullable DateTime, while ShiftWorkHourDto carries the same fields
    /// as strings.
    /// </summary>
    [Column("ANF_VON")] public DateTime? AnfVon { get; set; }
    [Column("ANF_BIS")] public DateTime? AnfBis { get; set; }

    [Column("PAUSE1_VON")] public DateTime? Pause1Von { get; set; }
    [Column("PAUSE1_BIS")] public DateTime? Pause1Bis { get; set; }
    [Column("PAUSE2_VON")] public DateTime? Pause2Von { get; set; }
    [Column("PAUSE2_BIS")] public DateTime? Pause2Bis { get; set; }
    [Column("PAUSE3_VON")] public DateTime? Pause3Von { get; set; }
    [Column("PAUSE3_BIS")] public DateTime? Pause3Bis { get; set; }

    [Column("ENDE_VON")] public DateTime? EndeVon { get; set; }
    [Column("ENDE_BIS")] public DateTime? EndeBis { get; set; }

    [Column("TAG_STD")] public DateTime? TagStd { get; set; }
    [Column("TAG_STD2")] public DateTime? TagStd2 { get; set; }
    [Column("TAG_STD3")] public DateTime? TagStd3 { get; set; }

    [Column("WAGETYPE")]
    [StringLength(20)]
    public string? Wagetype { get; set; }

    /// <summary>
    /// The creation and change stamps use ERF and AND column prefixes, and the user names are
    /// capped at 25 characters.
    /// </summary>
    [Column("ERFTSTAMP")] public DateTime? CreatedTimestamp { get; set; }
    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }
    [Column("ANDTSTAMP")] public DateTime? ModifiedTimestamp { get; set; }
    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }
}
