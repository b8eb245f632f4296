/*
 * Converts resource planning rows to DTOs and back. Day start and day end are stored as minutes
 * since midnight and shown in the DTO as "HH:mm" text. FromDbToDto is expanded once with LinqKit,
 * so the formatting helpers are inlined into the projection expression. ApplyDtoToDb writes edits
 * back and uses FromHhmm to turn the text times into minutes again.
 */
using System.Globalization;
using BeasBusiness.Models.Resource.ResourcePlanning;
using System.Linq.Expressions;
using LinqKit;

namespace BeasBusiness.Mappings.Entities.Resource.ResourcePlanning
{
    internal static class ResourcePlanningMapper
    {
        /// <summary>
        /// Integer division drops the remainder, so 615 minutes gives 10 hours.
        /// </summary>
        private static readonly Expression<Func<int, int>> HoursOf = minutes => minutes / 60;
        /// <summary>
        /// Null stays null; otherwise both parts are zero-padded to two digits. For example 615
        /// gives "10:15" and 5 gives "00:05". Values of 100 hours or more produce wider hour text.
        /// </summary>
        private static readonly Expression<Func<int?, string>> Hhmm = minutes =>
            minutes == null ? null :
            HoursOf.Compile().Invoke(minutes.Value).ToString("D2")
                + ":" + (minutes.Value % 60).ToString("D2");
        
        /// <remarks>Expanded (LinqKit), so the HH:mm helpers stand inlined in the query rather than as compiled delegates.</remarks>
        public static readonly Expression<Func<ResourcePlanningDB, ResourcePlanningDto>> FromDbToDto = ((Expression<Func<ResourcePlanningDB, ResourcePlanningDto>>)(db => new ResourcePlanningDto
        {
            Resource = db.Resource.Trim(),
            DateFrom = db.DateFrom,
            DateTo = db.DateTo,
            CapacityHoursPerDay = db.CapacityHoursPerDay,
            MachinePersonCount = db.MachinePersonCount,
            Reason = db.Reason,
            CheckCalendar = db.CheckCalendar,
            DayStart = Hhmm.Invoke(db.DayStartMinutes),
            DayEnd = Hhmm.Invoke(db.DayEndMinutes),
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        })).Expand();
        
        // "HH:mm" -> minutes since midnight. Null/blank -> null.
        public static int? FromHhmm(string time)
        {
            // A blank input clears the stored time instead of being treated as an error.
            if (string.IsNullOrWhiteSpace(time))
                return null;

            // Any parts after the second are ignored, so "08:30:00" is read as 08:30.
            // NumberStyles.Integer allows a sign and spaces around each part. Minutes are limited
            // to 0–59, but hours have no range check, so "25:00" gives 1500.
            var parts = time.Trim().Split(':');
            if (parts.Length < 2
                || !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var hh)
                || !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var mm)
                || mm < 0 || mm > 59)
            {
                // The exception message quotes the raw input as it was passed in.
                throw new ArgumentException($"'{time}' is not a time of day (HH:mm).");
            }

            // For example "08:30" gives 8 * 60 + 30 = 510.
            return hh * 60 + mm;
        }

        // Copies the editable values of a DTO onto an entity.
        public static void ApplyDtoToDb(ResourcePlanningDto dto, ResourcePlanningDB db)
        {
            // Resource and DateFrom are not copied. DateTo keeps only its date, so any time of day
            // is dropped.
            db.DateTo = dto.DateTo.Date;
            db.CapacityHoursPerDay = dto.CapacityHoursPerDay;
            db.MachinePersonCount = dto.MachinePersonCount;
            db.Reason = dto.Reason;
            db.CheckCalendar = dto.CheckCalendar;
            // A malformed DayStart throws here, after the fields above are already set on db.
            // DayEnd is parsed only if DayStart succeeds.
            db.DayStartMinutes = FromHhmm(dto.DayStart);
            db.DayEndMinutes = FromHhmm(dto.DayEnd);
        }
    }
}
