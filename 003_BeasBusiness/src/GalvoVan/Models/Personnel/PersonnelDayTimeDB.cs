/*
 * Maps the daily roster table, one row per person and date. Each row holds plan, availability and
 * attendance minutes, the first logon and the attendance end, an absence reason, shift and
 * period-rule codes, and day statistics in hours and days. Every measure is nullable, so code that
 * reads these rows must handle a day where any value is missing.
 */
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Personnel;

/// <summary>
/// Read model of BEAS_PERS_TIMES: the precomputed daily roster the
/// web reporting endpoints aggregate from instead of raw punches.
/// Not audited here.
/// </summary>
[NoPermissionResource("Covered by 'personnel'")]
[Table("BEAS_PERS_TIMES")] // cSpell:disable-line
[PrimaryKey(nameof(PersId), nameof(DateId))]
[NotAuditable("FDC-computed daily roster; recomputed wholesale by the desktop and web recalc engines")]
internal class PersonnelDayTimeDB
{
    /// <summary>
    /// Person and DateId together form the key. DateId is a full DateTime, so a stored time part
    /// would make a second row for the same calendar day.
    /// </summary>
    [Column("PERS_ID")]
    [System.ComponentModel.DataAnnotations.StringLength(20)]
    public string PersId { get; set; } = null!;

    /// <summary>date</summary>
    [Column("DATEID")]
    public DateTime DateId { get; set; }

    /// <summary>scheduled minutes</summary>
    [Column("PlanMinutes")]
    public int? PlanMinutes { get; set; }

    [Column("AvailableMinutes")]
    public int? AvailableMinutes { get; set; }

    /// <summary>actual attendance minutes</summary>
    [Column("AttendanceMinutes")]
    public int? AttendanceMinutes { get; set; }

    /// <summary>first logon</summary>
    [Column("AttendanceFrom")]
    public DateTime? AttendanceFrom { get; set; }

    /// <summary>
    /// This is the counterpart of AttendanceFrom, and together the two bound the attendance
    /// recorded for the day.
    /// </summary>
    [Column("AttendanceTo")]
    public DateTime? AttendanceTo { get; set; }

    /// <summary>Absence reason code or NULL.</summary>
    [Column("ABWGRND_ID")]
    [System.ComponentModel.DataAnnotations.StringLength(20)]
    public string? AbsenceReasonId { get; set; }

    /// <summary>
    /// This is an int like the minute columns. PersonnelCalendarDayDto documents its
    /// DifferenceMinutes as plan minus attendance.
    /// </summary>
    [Column("Difference")]
    public int? Difference { get; set; }

    /// <summary>
    /// Shift and period-rule codes hold up to 20 characters each, and both are nullable.
    /// </summary>
    [Column("SCHICHT_ID")]
    [System.ComponentModel.DataAnnotations.StringLength(20)]
    public string? ShiftId { get; set; }

    [Column("STDRGL_ID")]
    [System.ComponentModel.DataAnnotations.StringLength(20)]
    public string? StdRglId { get; set; }

    // Categorised day statistics, in hours and days.
    [Column("VacHour")]
    public decimal? VacHour { get; set; }

    [Column("VacDay")]
    public decimal? VacDay { get; set; }

    /// <summary>
    /// Each category pairs an hour figure with a day figure. Both are decimals, so part days can be
    /// stored.
    /// </summary>
    [Column("IllHour")]
    public decimal? IllHour { get; set; }

    [Column("IllDay")]
    public decimal? IllDay { get; set; }

    [Column("TrainingHour")]
    public decimal? TrainingHour { get; set; }

    [Column("TrainingDay")]
    public decimal? TrainingDay { get; set; }

    // Overtime tiers 1-3 in hours.
    [Column("OverTime1")]
    public decimal? OverTime1 { get; set; }

    [Column("OverTime2")]
    public decimal? OverTime2 { get; set; }

    [Column("OverTime3")]
    public decimal? OverTime3 { get; set; }

    // Time areas 1-3 in hours.
    [Column("TimeArea1")]
    public decimal? TimeArea1 { get; set; }

    [Column("TimeArea2")]
    public decimal? TimeArea2 { get; set; }

    [Column("TimeArea3")]
    public decimal? TimeArea3 { get; set; }
}
