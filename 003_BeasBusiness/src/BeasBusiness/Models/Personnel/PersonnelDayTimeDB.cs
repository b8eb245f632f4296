/*
 * Entity Framework Core mapping for the daily personnel roster, with one row per personnel and day
 * keyed on PersId plus DateId. A row holds plan, available and attendance minutes, the attendance
 * window, an absence reason, shift and rule ids, and decimal totals for vacation, illness,
 * training, overtime and time areas. PersonnelCalendarDayDto has matching fields under partly
 * different names: Date, AbsenceId and DifferenceMinutes.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Personnel {

    /// <summary>
    /// Maps to BEAS_PERS_TIMES — the daily personnel roster (one row per personnel per
    /// DATEID: shift/rule, plan vs available minutes, attendance window, difference).
    /// </summary>
    [Table("BEAS_PERS_TIMES")]
    [PrimaryKey(nameof(PersId), nameof(DateId))]
    [NotAuditable("FDC-computed daily roster; recomputed wholesale by the desktop and web recalc engines")]
    [NoPermissionResource("Covered by 'personnel'")]
    internal class PersonnelDayTimeDB
    {
        [Column("PERS_ID"), StringLength(20)] public string? PersId { get; set; }
        /// <summary>
        /// DateId is a non-nullable DateTime in the key, so a value with a time of day forms a
        /// different key from the same date at midnight.
        /// </summary>
        [Column("DATEID")] public DateTime DateId { get; set; }
        [Column("PlanMinutes")] public int? PlanMinutes { get; set; }
        [Column("AvailableMinutes")] public int? AvailableMinutes { get; set; }
        /// <summary>
        /// Minute figures are ints. They are separate from the attendance window below, so nothing
        /// here keeps them consistent with From and To.
        /// </summary>
        [Column("AttendanceMinutes")] public int? AttendanceMinutes { get; set; }
        /// <summary>Daily attendance window start.</summary>
        [Column("AttendanceFrom")] public DateTime? AttendanceFrom { get; set; }
        /// <summary>Daily attendance window end.</summary>
        [Column("AttendanceTo")] public DateTime? AttendanceTo { get; set; }
        [Column("ABWGRND_ID"), StringLength(20)] public string? AbsenceReasonId { get; set; }
        /// <summary>
        /// Difference is an int like the minute columns above. The calendar DTO exposes it as
        /// DifferenceMinutes.
        /// </summary>
        [Column("Difference")] public int? Difference { get; set; }
        [Column("SCHICHT_ID"), StringLength(20)] public string? ShiftId { get; set; }
        [Column("STDRGL_ID"), StringLength(20)] public string? StdRglId { get; set; }
        /// <summary>
        /// The vacation, illness, training, overtime and time-area totals are decimals, unlike the
        /// int minute columns, so they can hold fractional amounts.
        /// </summary>
        [Column("VacHour")] public decimal? VacHour { get; set; }
        [Column("VacDay")] public decimal? VacDay { get; set; }
        [Column("IllHour")] public decimal? IllHour { get; set; }
        [Column("IllDay")] public decimal? IllDay { get; set; }
        [Column("TrainingHour")] public decimal? TrainingHour { get; set; }
        [Column("TrainingDay")] public decimal? TrainingDay { get; set; }
        [Column("OverTime1")] public decimal? OverTime1 { get; set; }
        [Column("OverTime2")] public decimal? OverTime2 { get; set; }
        [Column("OverTime3")] public decimal? OverTime3 { get; set; }
        [Column("TimeArea1")] public decimal? TimeArea1 { get; set; }
        [Column("TimeArea2")] public decimal? TimeArea2 { get; set; }
        [Column("TimeArea3")] public decimal? TimeArea3 { get; set; }
    }
}
