/*
 * Turns a maintenance plan schedule request into its list of order dates. GetDates validates
 * first, so the generators can read the nullable request fields with ! without checking them
 * again. It then branches on RecurrenceType to one generator per pattern. Each generator stops
 * once it holds MaxOccurrences + 1 dates, which is enough for GetDates to reject an over-long
 * series without walking the whole range. The monthly and yearly generators share OnDayOfMonth to
 * fit the day into short months.
 */
using BeasBusiness.Models.Maintenance.MaintenancePlan;
using BeasBusiness.Others.Exceptions;
using ValidationException = System.ComponentModel.DataAnnotations.ValidationException;

namespace BeasBusiness.Others.Maintenance
{
    // The order dates of a maintenance plan schedule:
    //
    //  - one-off plan: a single order for StartDate;
    //  - recurring plan: an order for every date the pattern hits in the inclusive
    //          range [StartDate, EndDate].
    internal static class MaintenanceOrderSchedule
    {
        // The patterns a plan recurs at, as values of
        // MaintenancePlanScheduleRequestDto.RecurrenceType.
        public const int Daily = 1;
        public const int Weekly = 2;
        public const int Monthly = 3;
        public const int Yearly = 4;

        // The most orders one request may create.
        public const int MaxOccurrences = 3660;

        // The order dates a plan creates, ascending, after validating the schedule.
        public static IReadOnlyList<DateTime> GetDates(MaintenancePlanScheduleRequestDto request, DateTime today)
        {
            Validate(request, today);

            // Times of day are dropped, so the inclusive end is compared by calendar date.
            DateTime start = request.StartDate.Date;

            if (!request.Recurrence)
            {
                return [start];
            }

            DateTime end = request.EndDate!.Value.Date;
            int interval = request.Interval!.Value;

            // The discard arm handles Yearly, the only value left once Validate has limited
            // RecurrenceType to Daily through Yearly.
            List<DateTime> dates = (request.RecurrenceType!.Value) switch
            {
                Daily => GetDailyDates(start, end, interval),
                Weekly => GetWeeklyDates(start, end, interval, GetWeekdays(request)),
                Monthly => GetMonthlyDates(start, end, interval, request.DayOfMonth!.Value),
                _ => GetYearlyDates(start, end, interval, request.Month!.Value, request.DayOfMonth!.Value),
            };

            // The generators stop at MaxOccurrences + 1, so the count in this message is at most
            // 3661, not the full size of the series.
            if (dates.Count > MaxOccurrences)
            {
                throw new ValidationException(
                    $"The series would create {dates.Count} maintenance orders; at most {MaxOccurrences} are allowed in one request.");
            }

            return dates;
        }

        private static List<DateTime> GetDailyDates(DateTime start, DateTime end, int interval)
        {
            var dates = new List<DateTime>();

            // With start 1 March, end 10 March and interval 4, this gives 1, 5 and 9 March. The
            // end date is included whenever a step lands on it.
            for (DateTime d = start; d <= end && dates.Count <= MaxOccurrences; d = d.AddDays(interval))
            {
                dates.Add(d);
            }

            return dates;
        }

        private static List<DateTime> GetWeeklyDates(DateTime start, DateTime end, int interval, IReadOnlySet<DayOfWeek> weekdays)
        {
            var dates = new List<DateTime>();

            // Weeks run Monday to Sunday, and days are walked one at a time. After a Sunday with
            // interval > 1, the cursor jumps (interval - 1) * 7 + 1 days, to the Monday interval
            // weeks later; with interval 2, Sunday plus 8 lands on the Monday after next. Days in
            // the first week before start are never visited.
            for (DateTime d = start; d <= end && dates.Count <= MaxOccurrences;
                d = d.DayOfWeek == DayOfWeek.Sunday && interval > 1
                    ? d.AddDays((interval - 1) * 7 + 1)
                    : d.AddDays(1))
            {
                if (weekdays.Contains(d.DayOfWeek))
                {
                    dates.Add(d);
                }
            }

            return dates;
        }

        private static List<DateTime> GetMonthlyDates(DateTime start, DateTime end, int interval, int dayOfMonth)
        {
            var dates = new List<DateTime>();
            // Each date is computed from the first of the start month plus step * interval months,
            // not from the previous date, so clamping does not drift. Day 31 from 31 January gives
            // 31 January, 28 or 29 February, then 31 March.
            DateTime cursor = new(start.Year, start.Month, 1);

            for (int step = 0; dates.Count <= MaxOccurrences; step++)
            {
                DateTime date = OnDayOfMonth(cursor.AddMonths(step * interval), dayOfMonth);

                if (date > end)
                {
                    break;
                }

                // A date in the first month that falls before start is skipped: start 20 January
                // with day 10 makes 10 February the first order.
                if (date >= start)
                {
                    dates.Add(date);
                }
            }

            return dates;
        }

        private static List<DateTime> GetYearlyDates(DateTime start, DateTime end, int interval, int month, int dayOfMonth)
        {
            var dates = new List<DateTime>();

            for (int step = 0; dates.Count <= MaxOccurrences; step++)
            {
                // Years are counted from the start year, and month 2 with day 29 falls on 28
                // February in non-leap years. A date in the start year that falls before start is
                // skipped.
                DateTime date = OnDayOfMonth(new DateTime(start.Year + step * interval, month, 1), dayOfMonth);

                if (date > end)
                {
                    break;
                }

                if (date >= start)
                {
                    dates.Add(date);
                }
            }

            return dates;
        }

        // firstOfMonth with its day set to dayOfMonth, dropped to the month's last day when
        // the month is shorter - the 31st lands on the 30th, in February on the 28th/29th.
        private static DateTime OnDayOfMonth(DateTime firstOfMonth, int dayOfMonth)
        {
            int daysInMonth = DateTime.DaysInMonth(firstOfMonth.Year, firstOfMonth.Month);
            return firstOfMonth.AddDays(Math.Min(dayOfMonth, daysInMonth) - 1);
        }

        private static HashSet<DayOfWeek> GetWeekdays(MaintenancePlanScheduleRequestDto request)
        {
            var weekdays = new HashSet<DayOfWeek>();

            AddIf(weekdays, request.Monday, DayOfWeek.Monday);
            AddIf(weekdays, request.Tuesday, DayOfWeek.Tuesday);
            AddIf(weekdays, request.Wednesday, DayOfWeek.Wednesday);
            AddIf(weekdays, request.Thursday, DayOfWeek.Thursday);
            AddIf(weekdays, request.Friday, DayOfWeek.Friday);
            AddIf(weekdays, request.Saturday, DayOfWeek.Saturday);
            AddIf(weekdays, request.Sunday, DayOfWeek.Sunday);

            return weekdays;
        }

        private static void AddIf(HashSet<DayOfWeek> weekdays, bool ticked, DayOfWeek day)
        {
            if (ticked)
            {
                weekdays.Add(day);
            }
        }

        private static void Validate(MaintenancePlanScheduleRequestDto request, DateTime today)
        {
            // One-off plans are checked too, and this runs before the other rules, so a past start
            // is reported alone as a plain ValidationException.
            if (request.StartDate.Date < today.Date)
            {
                throw new ValidationException("The start date must not be in the past.");
            }

            if (!request.Recurrence)
            {
                return;
            }

            // Field problems are collected and thrown together as one FieldValidationException, so
            // every bad field is reported at once.
            var errors = new List<FieldError>();

            if (request.EndDate is null)
            {
                errors.Add(new FieldError(nameof(request.EndDate), FieldRule.Required));
            }

            // A missing or out-of-range type also skips the weekday, day and month checks below,
            // because each of them tests for one specific type.
            if (request.RecurrenceType is null
                || request.RecurrenceType is not (>= Daily and <= Yearly))
            {
                errors.Add(new FieldError(nameof(request.RecurrenceType), FieldRule.Range)
                {
                    Min = Daily,
                    Max = Yearly,
                    Value = request.RecurrenceType
                });
            }

            if (request.Interval is null || request.Interval < 1)
            {
                errors.Add(new FieldError(nameof(request.Interval), FieldRule.Range)
                {
                    Min = 1,
                    Value = request.Interval
                });
            }

            if (request.RecurrenceType == Weekly
                && GetWeekdays(request).Count == 0)
            {
                // A weekly plan with no weekday ticked is reported under the Monday field name.
                errors.Add(new FieldError(nameof(MaintenancePlanScheduleRequestDto.Monday), FieldRule.Required));
            }

            if (request.RecurrenceType is Monthly or Yearly
                && request.DayOfMonth is not (>= 1 and <= 31))
            {
                errors.Add(new FieldError(nameof(request.DayOfMonth), FieldRule.Range)
                {
                    Min = 1,
                    Max = 31,
                    Value = request.DayOfMonth
                });
            }

            if (request.RecurrenceType == Yearly
                && request.Month is not (>= 1 and <= 12))
            {
                errors.Add(new FieldError(nameof(request.Month), FieldRule.Range)
                {
                    Min = 1,
                    Max = 12,
                    Value = request.Month
                });
            }

            if (errors.Count > 0)
            {
                throw new FieldValidationException(errors);
            }

            // This check is reached only once every field is valid. The end must be strictly later
            // than the start, so an end equal to the start is rejected.
            if (request.EndDate!.Value.Date <= request.StartDate.Date)
            {
                throw new ValidationException("The end date must be after the start date.");
            }
        }
    }
}
