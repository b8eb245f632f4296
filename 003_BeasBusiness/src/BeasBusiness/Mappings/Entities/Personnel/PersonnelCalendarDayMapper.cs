/*
 * Converts a stored personnel day into a calendar day DTO and turns blank shift and absence ids
 * into null.
 */
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Mappings.Entities.Personnel
{
    // PersonnelDayTimeDB -> PersonnelCalendarDayDto, no audit fields.
    internal static class PersonnelCalendarDayMapper
    {
        private static string? Trimmed(string? value) =>
            string.IsNullOrWhiteSpace(value) ? null : value.Trim();

        /// <summary>
        /// Date keeps only the day part of DateId, the Difference column becomes DifferenceMinutes,
        /// and AbsenceReasonId becomes AbsenceId.
        /// </summary>
        public static PersonnelCalendarDayDto ToDto(PersonnelDayTimeDB db) => new()
        {
            Date = db.DateId.Date,
            PlanMinutes = db.PlanMinutes,
            AvailableMinutes = db.AvailableMinutes,
            AttendanceMinutes = db.AttendanceMinutes,
            AttendanceFrom = db.AttendanceFrom,
            AttendanceTo = db.AttendanceTo,
            DifferenceMinutes = db.Difference,
            ShiftId = Trimmed(db.ShiftId),
            AbsenceId = Trimmed(db.AbsenceReasonId),
        };
    }
}
