/*
 * Turns one person's loaded data for one day into a single roster row. CalculateDay picks the
 * shift and the regime, derives the Soll from the model or the shift windows, and scales it by the
 * day's workday percentage. It then credits each absence that covers the day and, for days up to
 * today, adds booked attendance and time-area minutes. OvertimeTiers splits the Ist minus Soll
 * difference into tiers, and hour values become whole minutes at the end. The helpers work only on
 * the passed-in FdcDataSet, resolver and row lists, and keep no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeasBusiness.Models.AbsenceTime;
using BeasBusiness.Models.AbsenceType;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ShiftDefinition;

namespace BeasBusiness.Services.Implementations.Entities.Personnel.Fdc;

/// <summary>Inputs, absences, Soll/Ist and Zeitbereiche → one <c>PersonnelDayTimeDB</c> row.</summary>
internal static class FdcRosterCalculator
{
    /// <summary>One row for the given day on the internal Soll/Ist scale.</summary>
    public static PersonnelDayTimeDB CalculateDay(
        FdcDataSet data, AttendanceEffectiveValueResolver resolver, string trimmedPersId,
        DateTime day, DateTime today)
    {
        // Normalising to midnight matters because the later lookups (rows, holidays, percentages,
        // dictionaries) compare against the date only.
        day = day.Date;
        var (shiftId, stdRglId) = resolver.ResolveDay(day);
        // A row belongs to the day of its BewertungDat when set, else of its VonDat; sorting by
        // VonDat makes rows[0] the earliest booking.
        var rows = data.AttendanceRows
            .Where(r => (r.BewertungDat ?? r.VonDat).Date == day).OrderBy(r => r.VonDat).ToList();
        var first = rows.Count > 0 ? rows[0] : null;
        var rowShift  = Trim(first?.RechSchichtId);
        var rowRegime = Trim(first?.RechStdRglId);
        // A non-blank shift or regime on the earliest row replaces the resolver's value, so
        // windows, rule and lunch check all follow the booked shift.
        if (rowShift  is not null) shiftId  = rowShift;
        if (rowRegime is not null) stdRglId = rowRegime;
        var windows = data.WindowsFor(day, shiftId);

        var rule    = stdRglId is not null ? data.RulesById.GetValueOrDefault(stdRglId) : null;
        // A date missing from WorkdayPercentByDate gives 0, so the day has zero Soll unless the
        // holiday rule below lifts it to 100.
        var wsekDay = data.WorkdayPercentByDate.GetValueOrDefault(day);
        // A holiday counted as workday is a full workday.
        if (rule?.HolidayWorkday == true && data.HolidayDates.Contains(day) && wsekDay < 100m) wsekDay = 100m;
        var targetSeconds = TargetHoursSeconds(data, resolver, day, windows);
        // E.g. 28,800 target seconds on a 50 % workday give 8 h × 0.5 = 4 h Soll.
        var dailySoll     = (targetSeconds / 3600m) * (wsekDay / 100m); // Soll hours on the Wochenstunden scale
        var plan = dailySoll;
        // Before the entry date or after the exit date the plan drops to zero, while absences and
        // attendance are still counted.
        if (data.Person?.EntryDate is { } entry && entry.Date > day) plan = 0m;
        if (data.Person?.ExitDate  is { } exit  && exit.Date  < day) plan = 0m;
        var istHours = 0m; var availableMinutes = 0m;
        var vacHours = 0m; var vacDays = 0m; var illHours = 0m; var illDays = 0m;
        var trHours  = 0m; var trDays  = 0m; string? absenceReasonId = null; var validAttendance = true;
        var firstAbsence = true;
        // Absences whose Von..Bis covers the day are taken in start order; a null Bis means the
        // absence ends on its Von day.
        foreach (var absence in data.Absences
            .Where(a => a.Von?.Date <= day && (a.Bis ?? a.Von)?.Date >= day).OrderBy(a => a.Von))
        {
            var type      = Trim(absence.AbsenceReasonId) is { Length: > 0 } id
                ? data.AbsenceTypesById.GetValueOrDefault(id) : null;
            // Only the first non-blank absence reason is kept on the row.
            absenceReasonId ??= Trim(absence.AbsenceReasonId);
            var typePercent = (decimal)(type?.PaidPercent ?? 0);
            decimal credited, fullTypeHours;
            // Explicit hours are credited at the type's paid percent without workday scaling, e.g.
            // 4 h at 50 % credits 2 h.
            if (absence.Hours is > 0m)
            {
                credited      = absence.Hours.Value / 100m * typePercent;
                fullTypeHours = absence.Hours.Value;
            }
            else
            {
                // Otherwise HoursType picks the basis: 1 and 2 take the shift's second or third
                // day length, anything else the day's target; e.g. an 8 h basis, 100 % paid, on a
                // 50 % day credits 4 h.
                var basisSeconds = (type?.HoursType ?? 0) switch
                {
                    1 => windows?.TagStd2Sec ?? 0,
                    2 => windows?.TagStd3Sec ?? 0,
                    _ => targetSeconds
                };
                var full = basisSeconds / 3600m;
                credited      = full * typePercent / 100m * (wsekDay / 100m);
                fullTypeHours = full * (wsekDay / 100m);
                // Only computed absences flagged IfAvailable add to the available minutes.
                if (absence.IfAvailable == 1) availableMinutes += credited * 60m;
            }
            istHours += credited;
            // Each category percent scaled by the workday gives a day fraction, e.g.
            // VacationPercent 100 on a 50 % day adds 0.5 vacation days; hours take that percent of
            // fullTypeHours, regardless of PaidPercent.
            var vacHours1 = (type?.VacationPercent ?? 0) * (wsekDay / 100m);
            var illHours1 = (type?.SickPercent     ?? 0) * (wsekDay / 100m);
            var trHours1  = (type?.TrainingPercent ?? 0) * (wsekDay / 100m);
            vacDays += vacHours1 / 100m; illDays += illHours1 / 100m; trDays += trHours1 / 100m;
            if (vacHours1 > 0m) vacHours += fullTypeHours * (type?.VacationPercent ?? 0) / 100m;
            if (illHours1 > 0m) illHours += fullTypeHours * (type?.SickPercent     ?? 0) / 100m;
            if (trHours1  > 0m) trHours  += fullTypeHours * (type?.TrainingPercent ?? 0) / 100m;
            // Only the first absence in start order can mark the day free of work and zero the
            // plan.
            if (firstAbsence && absence.FreeOfWork == 1) plan = 0m;
            firstAbsence = false;
            // Each absence overwrites the flag, so the last one in start order decides whether
            // attendance rows count toward Ist; a null AnwBeachtung counts them.
            validAttendance = (absence.AnwBeachtung ?? 1) == 1;
        }

        var timeArea1 = 0m; var timeArea2 = 0m; var timeArea3 = 0m;
        DateTime? attendanceFrom = null;
        DateTime? attendanceTo   = null;
        // Future days get no attendance, time areas or lunch deduction, and their difference is
        // forced to zero below.
        if (day <= today)
        {
            foreach (var row in rows)
            {
                var manual = Trim(row.Manuell) == "M";
                // Rows whose trimmed Manuell is "M" use DauerMin; all other rows use the computed
                // duration.
                var rowSeconds = manual ? (row.DauerMin ?? 0m) * 60m : RowDurationSeconds(row);
                // When the deciding absence excludes attendance, booked rows still feed the time
                // areas but add nothing to Ist or to the available minutes.
                if (validAttendance)
                {
                    istHours += rowSeconds / 3600m;
                    availableMinutes += manual ? row.DauerMin ?? 0m : rowSeconds / 60m;
                }

                if (!manual && windows is not null && rule is not null)
                {
                    // Manual rows are excluded from the time areas.
                    AddTimeAreas(row, windows, rule, ref timeArea1, ref timeArea2, ref timeArea3);
                    // Minutes past the model's Ueber1Zeit are added to area 1 on top of that row's
                    // window minutes.
                    timeArea1 += LegacyOvertimeMinutes(resolver.ModelFor(day), row, windows, rule);
                }
            }

            attendanceFrom = first?.VonDat;
            // The borders are the earliest row's start and the end of the latest-starting row.
            attendanceTo   = rows.Count > 0 ? rows[^1].BisDat : null;
            if (windows is not null)
                istHours -= LunchShortfallHours(rows, data.ShiftsById, shiftId);
        }

        var istDiff = day > today ? 0m : istHours - plan;
        var (ot1, ot2, ot3) = OvertimeTiers(istDiff, rule);

        return new PersonnelDayTimeDB
        {
            PersId            = trimmedPersId,
            DateId            = day,
            ShiftId           = shiftId,
            StdRglId          = stdRglId,
            AbsenceReasonId   = absenceReasonId,
            // Soll/ToDo/Zahlungsgrundlage is whole Soll minutes with C# round-half-away semantics.
            PlanMinutes       = RoundedMinutes(plan),
            AttendanceMinutes = RoundedMinutes(istHours),
            // A day without attendance uses the day itself as both borders.
            AttendanceFrom    = attendanceFrom ?? day,
            AttendanceTo      = attendanceTo ?? day,
            Difference        = RoundedMinutes(istDiff),
            AvailableMinutes  = (int)Math.Round(availableMinutes, MidpointRounding.AwayFromZero),
            VacHour           = vacHours, VacDay = vacDays,
            IllHour           = illHours, IllDay = illDays,
            TrainingHour      = trHours,  TrainingDay = trDays,
            OverTime1         = ot1, OverTime2 = ot2, OverTime3 = ot3,
            // Minutes per time area; zero for absence/empty/manual-only days.
            TimeArea1 = timeArea1, TimeArea2 = timeArea2, TimeArea3 = timeArea3
        };
    }

    /// <summary>Splits the Ist-Soll difference into the rule's three overtime tiers.</summary>
    public static (decimal Ot1, decimal Ot2, decimal Ot3) OvertimeTiers(decimal istDiffHours, FdcRoundingRule? rule)
    {
        // A missing rule or a zero or negative difference yields no overtime.
        if (rule is null || istDiffHours <= 0m) return (0m, 0m, 0m);
        decimal ot1 = 0m, ot2 = 0m, ot3 = 0m;
        // Highest tier first; each tier takes the excess above its threshold.
        var remaining = istDiffHours;
        // E.g. 5 h with thresholds 1/2/4: tier 3 gets 1 h and remaining becomes 4, tier 2 gets 2 h
        // and remaining becomes 2, tier 1 gets 1 h; a zero threshold disables its tier.
        if (rule.Overtime3FromHours > 0m && remaining > rule.Overtime3FromHours)
        {
            ot3 = remaining - rule.Overtime3FromHours;
            remaining = rule.Overtime3FromHours;
        }
        if (rule.Overtime2FromHours > 0m && remaining > rule.Overtime2FromHours)
        {
            ot2 = remaining - rule.Overtime2FromHours;
            remaining = rule.Overtime2FromHours;
        }
        if (rule.Overtime1FromHours > 0m && remaining > rule.Overtime1FromHours)
            ot1 = remaining - rule.Overtime1FromHours;
        return (ot1, ot2, ot3);
    }

    /// <summary>Soll for the day in seconds.</summary>
    private static decimal TargetHoursSeconds(
        FdcDataSet data, AttendanceEffectiveValueResolver resolver, DateTime day, FdcShiftWindows? windows)
    {
        // A positive Sollstunden from the day's model wins over the shift's day length.
        var hoursAt100 = resolver.ModelFor(day)?.Sollstunden ?? 0m;
        if (hoursAt100 > 0m)
        {
            // The model's Sollstunden is spread over the month's workday percentages.
            var monthPercent = data.WorkdayPercentByDate
                .Where(kvp => kvp.Key.Year == day.Year && kvp.Key.Month == day.Month)
                .Sum(kvp => kvp.Value / 100m);
            // E.g. 160 h over a month of 20 full workdays (monthPercent 20) gives 8 h = 28,800 s,
            // which the caller then scales by the day's percentage.
            if (monthPercent > 0m) return hoursAt100 / monthPercent * 3600m;
        }
        // Without a model value, or when the month has no workday percentage, the shift's
        // TagStdSec is used, or zero without windows.
        return windows?.TagStdSec ?? 0;
    }

    /// <summary>Adds the row's minutes inside each configured time area; a row over midnight
    /// is split into two pieces.</summary>
    private static void AddTimeAreas(
        AttendanceTimeDB row, FdcShiftWindows windows, FdcRoundingRule rule,
        ref decimal area1, ref decimal area2, ref decimal area3)
    {
        // Rows lacking either computed time add nothing.
        if (row.VonRechDat is not { } von || row.BisRechDat is not { } bis) return;
        var segments = new List<(int Area, int From, int To)>();
        AddWindowSegments(segments, 1, rule.TimeArea1Window);
        AddWindowSegments(segments, 2, rule.TimeArea2Window);
        AddWindowSegments(segments, 3, rule.TimeArea3Window);
        if (segments.Count == 0) return;

        // Bookings are compared as seconds since midnight; a row ending on another date is split
        // into start→86,400 and 0→end.
        var booking = ((int)von.TimeOfDay.TotalSeconds, (int)bis.TimeOfDay.TotalSeconds);
        (int From, int To)[] pieces = von.Date == bis.Date
            ? [booking]
            : [(booking.Item1, 86_400), (0, booking.Item2)];
        foreach (var (area, from, to) in segments)
        foreach (var (pieceFrom, pieceTo) in pieces)
        {
            // Empty segments and pieces that do not touch the segment are skipped; each overlap is
            // break-adjusted before it is converted to minutes.
            if (to <= from || pieceFrom > to || pieceTo < from) continue;
            var overlapFrom = Math.Max(pieceFrom, from);
            var overlapTo   = Math.Min(to, pieceTo);
            var minutes     = FdcTimeCalculator.BreakAdjustedDurationSec(
                    overlapFrom, overlapTo, windows, rule) / 60;
            if (minutes <= 0) continue;
            switch (area)
            {
                case 1: area1 += minutes; break;
                case 2: area2 += minutes; break;
                // Any area other than 1 or 2 is counted in area 3.
                default: area3 += minutes; break;
            }
        }
    }

    /// <summary>A wrapping area splits into a from→midnight and a midnight→end segment.</summary>
    private static void AddWindowSegments(
        List<(int Area, int From, int To)> target, int area, (int From, int To)? window)
    {
        if (window is not { } w) return;
        // E.g. a window 79,200→21,600 (22:00–06:00) yields 79,200→86,400 and 0→21,600; equal
        // bounds give an empty segment that is skipped later.
        if (w.To < w.From)
        {
            target.Add((area, w.From, 86_400));
            target.Add((area, 0, w.To));
        }
        else
        {
            target.Add((area, w.From, w.To));
        }
    }

    /// <summary>Break-adjusted minutes a row runs past the model's <c>Ueber1Zeit</c>.</summary>
    private static decimal LegacyOvertimeMinutes(
        PersonnelRuleWorkingTimeDB? model, AttendanceTimeDB row,
        FdcShiftWindows windows, FdcRoundingRule rule)
    {
        // A missing, unparsable or non-positive Ueber1Zeit yields nothing; e.g. with 18:00 and a
        // row ending 19:30, 18:00→19:30 is break-adjusted, giving at most 90 minutes.
        if (!TimeSpan.TryParse(model?.Ueber1Zeit?.Trim(), out var maxStartHours)
            || maxStartHours <= TimeSpan.Zero) return 0m;
        if (row.BisRechDat is not { } end || end.TimeOfDay <= maxStartHours) return 0m;
        return FdcTimeCalculator.BreakAdjustedDurationSec(
            (int)maxStartHours.TotalSeconds, (int)end.TimeOfDay.TotalSeconds,
            windows, rule) / 60m;
    }

    /// <summary>Hours of lunch break not taken: <c>Mittag_Dauer</c> minus the unbooked time between
    /// <c>Mittag_Von</c> and <c>Mittag_Bis</c>; subtracted from Ist.</summary>
    private static decimal LunchShortfallHours(
        List<AttendanceTimeDB> dayRows, Dictionary<string, ShiftDefinitionDB> shiftsById, string? dayShift)
    {
        var shift = dayShift is null ? null : shiftsById.GetValueOrDefault(dayShift);
        // No lunch window or duration on the shift, or a window starting at midnight, means no
        // deduction.
        if (shift?.MittagVon is null || shift.MittagBis is null || shift.MittagDauer is null) return 0m;
        var vonSec = (int)shift.MittagVon.Value.TimeOfDay.TotalSeconds;
        if (vonSec <= 0) return 0m;
        var bisSec = (int)shift.MittagBis.Value.TimeOfDay.TotalSeconds;
        var booked = 0;
        foreach (var r in dayRows)
        {
            if (r.VonRechDat is not { } von || r.BisRechDat is not { } bis) continue;
            var s = (int)von.TimeOfDay.TotalSeconds;
            var e = (int)bis.TimeOfDay.TotalSeconds;
            // Each row's overlap with the lunch window is summed as booked time.
            if (s <= bisSec && e >= vonSec) booked += Math.Min(e, bisSec) - Math.Max(s, vonSec);
        }
        var shortfall = bisSec - vonSec - booked;
        var mittag    = (int)shift.MittagDauer.Value.TimeOfDay.TotalSeconds;
        // E.g. lunch 12:00–13:00 with a 30-minute Mittag_Dauer and the whole hour booked:
        // shortfall 0 < 1,800, so 0.5 h is subtracted; 40 unbooked minutes subtract nothing.
        return shortfall >= mittag ? 0m : (mittag - shortfall) / 3600m;
    }

    /// <summary>Row duration in seconds; a visible <c>RechDauer</c> is cut to whole minutes.</summary>
    private static decimal RowDurationSeconds(AttendanceTimeDB row)
    {
        if (row.RechDauer is { } visible)
        {
            var seconds = (int)visible.TimeOfDay.TotalSeconds;
            // Seconds are cut to whole minutes, e.g. 1,830 s becomes 1,800 s.
            return seconds - seconds % 60;
        }
        // Without RechDauer the stored minutes are used, or zero when they are null.
        return (row.RechDauerMin ?? 0m) * 60m;
    }

    // Hours to whole minutes, rounded half away from zero.
    private static int RoundedMinutes(decimal hours) =>
        (int)Math.Round(hours * 60m, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Blank or whitespace-only text becomes null, so callers can rely on null checks and ?? alone.
    /// </summary>
    private static string? Trim(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
