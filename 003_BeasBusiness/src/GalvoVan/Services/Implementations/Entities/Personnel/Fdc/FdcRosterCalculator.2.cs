using BeasBusiness.Models;
using BeasBusiness.Models.AbsenceTime;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ShiftDefinition;

namespace BeasBusiness.Services.Implementations.Entities.Personnel.Fdc;

/// <summary>
/// The pure per-day computation of a personnel roster: planned time, attendance, absences,
/// time areas and overtime tiers for ONE personnel member and ONE date, computed from an
/// already loaded <see cref="FdcDataSet"/>.
///
/// PlanMinutes        - target hours of the day scaled by the day percentage; zero outside
///                      entry/exit and when the first absence of the day is free of work
/// AttendanceMinutes  - paid absence hours + stamped time - lunch shortfall
/// AttendanceFrom/To  - start of the first / end of the last stamp, otherwise the day itself
/// Difference         - attendance - planned time; zero for future days
/// AvailableMinutes   - available absence minutes + stamped minutes
/// VacHour / VacDay, IllHour / IllDay, TrainingHour / TrainingDay - shares of the absences
///                      by the percentages of their absence type
/// OverTime1-3        - tiers of a positive difference by the rounding rule
/// TimeArea1-3        - break-adjusted minutes of computed stamps in the rule's time windows
/// </summary>
internal static class FdcRosterCalculator
{
    /// <summary>
    /// Computes one day's record for one person from already loaded data. The day is normalised to
    /// midnight, and days after today get no stamp-based attendance and a zero difference.
    /// </summary>
    public static PersonnelDayTimeDB CalculateDay(
        FdcDataSet data, AttendanceEffectiveValueResolver resolver,
        string trimmedPersId, DateTime day, DateTime today)
    {
        day = day.Date;

        var (shiftId, rosterRuleId) = resolver.ResolveDay(day);

        // The first stamp's computed shift and rule override the day template.
        var attendances = data.AttendanceRows
            .Where(x => (x.BewertungDat ?? x.VonDat).Date == day)
            .OrderBy(x => x.VonDat)
            .ToList();
        // Stamps are ordered by VonDat. The first one supplies the computed shift/rule overrides
        // and AttendanceFrom, and the last one supplies AttendanceTo.
        var dayAttendance = attendances.Count > 0 ? attendances[0] : null;
        var rechShiftId = Trim(dayAttendance?.RechSchichtId);
        var rechRuleId = Trim(dayAttendance?.RechStdRglId);
        if (rechShiftId != null)
        {
            shiftId = rechShiftId;
        }
        if (rechRuleId != null)
        {
            rosterRuleId = rechRuleId;
        }
        var dayShift = shiftId;

        // The windows come from the shift after the stamp override, so the target hours and lunch
        // check follow the computed shift.
        var windows = data.WindowsFor(day, dayShift);
        FdcRoundingRule? rule = rosterRuleId != null
            ? data.RulesById.GetValueOrDefault(rosterRuleId)
            : null;

        // Day factor: a holiday workday rule raises a holiday's day percentage to at least 100.
        var dayPercent = data.WorkdayPercentByDate.GetValueOrDefault(day, 0m);
        // Only percentages below 100 are raised. A day already above 100 % keeps its value.
        if (rule is { HolidayWorkday: true } && data.HolidayDates.Contains(day) && dayPercent < 100m)
        {
            dayPercent = 100m;
        }

        var targetHoursSeconds = TargetHoursSeconds(data, resolver, day, windows);

        var planHours = targetHoursSeconds / 3600m * (dayPercent / 100m);

        // No planned time before entry or after exit.
        if (data.Person?.EntryDate is { } _entry && _entry.Date > day)
        {
            planHours = 0m;
        }
        if (data.Person?.ExitDate is { } _exit && _exit.Date < day)
        {
            planHours = 0m;
        }

        // Absences cover all categories simultaneously.
        decimal attendanceHours = 0m, availableMinutes = 0m;
        decimal vacDay = 0m, illDay = 0m, trainingDay = 0m;
        decimal vacationHours = 0m, sickHours = 0m, trainingHours = 0m;
        string? dayAbsenceReason = null;
        var firstAbsence = true;
        var anwBeachtung = true;

        foreach (var absence in data.Absences
            .Where(a => a.Von.HasValue && a.Von.Value.Date <= day
                     && (a.Bis ?? a.Von).Value.Date >= day)
            .OrderBy(a => a.Von))
        {
            var type = Trim(absence.AbsenceReasonId) is { } reasonId
                ? data.AbsenceTypesById.GetValueOrDefault(reasonId)
                : null;
            // The record keeps the reason of the earliest absence that has a non-blank reason.
            dayAbsenceReason ??= Trim(absence.AbsenceReasonId);
            var paidPercent = (type?.PaidPercent).GetValueOrDefault(); // NULL -> 0

            decimal absenceHours, baseHours;
            // An absence with explicit hours uses those hours unscaled. It is never scaled by the
            // day percentage and never adds to the available minutes.
            if (absence.Hours.GetValueOrDefault() > 0m)
            {
                absenceHours = absence.Hours!.Value / 100m * paidPercent;
                baseHours = absence.Hours.Value; // no availability scaling
            }
            else
            {
                // Basis of the scaling: period target 2 (1), period target 3 (2), otherwise target hours
                decimal basisSeconds = (type?.HoursType).GetValueOrDefault() switch
                {
                    1 => windows?.TagStd2Sec ?? 0,
                    2 => windows?.TagStd3Sec ?? 0,
                    _ => targetHoursSeconds
                };

                // Example: an 8 h basis at 80 % paid on a 50 % day gives 8 × 80 / 100 × 0.5 = 3.2
                // h, while the base hours are 4 h.
                absenceHours = basisSeconds / 3600m * paidPercent / 100m * (dayPercent / 100m);
                baseHours = basisSeconds / 3600m * (dayPercent / 100m);
                if (absence.IfAvailable == 1)
                {
                    availableMinutes += absenceHours * 60m;
                }
            }

            attendanceHours += absenceHours;

            var vacPercentUsed = (type?.VacationPercent).GetValueOrDefault() * (dayPercent / 100m);
            var illPercentUsed = (type?.SickPercent).GetValueOrDefault() * (dayPercent / 100m);
            var trainingPercentUsed = (type?.TrainingPercent).GetValueOrDefault() * (dayPercent / 100m);

            vacDay += vacPercentUsed / 100m;
            illDay += illPercentUsed / 100m;
            trainingDay += trainingPercentUsed / 100m;

            if (vacPercentUsed > 0m)
            {
                vacationHours += baseHours * (type?.VacationPercent).GetValueOrDefault() / 100m;
            }
            if (illPercentUsed > 0m)
            {
                sickHours += baseHours * (type?.SickPercent).GetValueOrDefault() / 100m;
            }
            if (trainingPercentUsed > 0m)
            {
                trainingHours += baseHours * (type?.TrainingPercent).GetValueOrDefault() / 100m;
            }

            // Only the first absence in Von order can zero the planned time. A later free-of-work
            // absence leaves the plan in place.
            if (firstAbsence && absence.FreeOfWork == 1)
            {
                planHours = 0m; // first absence of the day is free of work: no planned time
            }
            firstAbsence = false;

            // Only the last absence of the day decides whether stamps are counted. A later absence
            // with AnwBeachtung 0 makes the stamps add no attendance and no available minutes.
            anwBeachtung = (absence.AnwBeachtung ?? 1) == 1;
        }

        // ===== MANUAL/COMPUTED STAMPS AND TIME AREAS =====
        decimal area1 = 0m, area2 = 0m, area3 = 0m;
        var attendanceFrom = (DateTime?)null;
        var attendanceTo = (DateTime?)null;

        if (day <= today)
        {
            foreach (var row in attendances)
            {
                var isManual = Trim(row.Manuell) == "M";
                var rowSeconds = isManual
                    ? (row.DauerMin ?? 0m) * 60m
                    : RowDurationSeconds(row);

                if (anwBeachtung)
                {
                    attendanceHours += rowSeconds / 3600m;
                    // For manual stamps the minutes are taken as stored. For computed stamps they
                    // are derived from the floored duration in seconds.
                    availableMinutes += isManual ? (row.DauerMin ?? 0m) : rowSeconds / 60m;
                }

                if (!isManual && windows != null && rule != null)
                {
                    AddTimeAreas(row, windows, rule, ref area1, ref area2, ref area3);
                    // Minutes past the model's Ueber1Zeit are added to time area 1 on top of its
                    // window minutes.
                    area1 += LegacyOvertimeMinutes(resolver.ModelFor(day), row, windows, rule);
                }
            }

            attendanceFrom = dayAttendance?.VonDat;
            attendanceTo = attendances.Count > 0 ? attendances[attendances.Count - 1].BisDat : null;

            // Lunch deduction.
            if (windows != null)
            {
                // The lunch shortfall is deducted even when anwBeachtung suppressed the stamp
                // hours, so attendance can drop below the absence hours.
                attendanceHours -= LunchShortfallHours(attendances, data.ShiftsById, dayShift);
            }
        }

        // ===== FINAL =====
        decimal diffHours;
        if (day > today)
        {
            diffHours = 0m;
        }
        else
        {
            diffHours = attendanceHours - planHours;
        }

        // The tiers are built from the unrounded hour difference. Difference itself is rounded to
        // minutes.
        var (ot1, ot2, ot3) = OvertimeTiers(diffHours, rule);

        return new PersonnelDayTimeDB
        {
            PersId = trimmedPersId,
            DateId = day,
            ShiftId = shiftId,
            StdRglId = rosterRuleId,
            AbsenceReasonId = dayAbsenceReason,
            PlanMinutes = RoundedMinutes(planHours),
            AttendanceMinutes = RoundedMinutes(attendanceHours),
            AttendanceFrom = attendanceFrom.GetValueOrDefault(day),
            AttendanceTo = attendanceTo.GetValueOrDefault(day),
            Difference = RoundedMinutes(diffHours),
            AvailableMinutes = (int)Math.Round(availableMinutes, MidpointRounding.AwayFromZero),
            VacHour = vacationHours,
            VacDay = vacDay,
            IllHour = sickHours,
            IllDay = illDay,
            TrainingHour = trainingHours,
            TrainingDay = trainingDay,
            OverTime1 = ot1,
            OverTime2 = ot2,
            OverTime3 = ot3,
            TimeArea1 = area1,
            TimeArea2 = area2,
            TimeArea3 = area3
        };
    }

    /// <summary>
    /// Splits a positive difference into overtime tiers: hours above the tier 3 threshold go
    /// to tier 3, hours between the tier 2 and tier 3 thresholds to tier 2, hours between the
    /// tier 1 and tier 2 thresholds to tier 1. A threshold of zero disables its tier.
    /// </summary>
    public static (decimal, decimal, decimal) OvertimeTiers(decimal istDiffHours, FdcRoundingRule? rule)
    {
        if (rule == null || istDiffHours <= 0m)
        {
            return (0m, 0m, 0m);
        }

        decimal tier1 = 0m, tier2 = 0m, tier3 = 0m;
        var remaining = istDiffHours;
        // Tiers are peeled from the top. Example: 5 h with thresholds 1/2/3 gives tier3 2, tier2
        // 1, tier1 1.
        if (rule.Overtime3FromHours > 0m && remaining > rule.Overtime3FromHours)
        {
            tier3 = remaining - rule.Overtime3FromHours;
            remaining = rule.Overtime3FromHours;
        }
        if (rule.Overtime2FromHours > 0m && remaining > rule.Overtime2FromHours)
        {
            tier2 = remaining - rule.Overtime2FromHours;
            remaining = rule.Overtime2FromHours;
        }
        if (rule.Overtime1FromHours > 0m && remaining > rule.Overtime1FromHours)
        {
            tier1 = remaining - rule.Overtime1FromHours;
        }
        return (tier1, tier2, tier3);
    }

    /// <summary>
    /// Target hours of the day in seconds:
    /// 1. a positive model target (Sollstunden) spread over the weighted workdays of the month,
    /// 2. otherwise the day target of the shift windows.
    /// </summary>
    private static decimal TargetHoursSeconds(
        FdcDataSet data, AttendanceEffectiveValueResolver resolver, DateTime day, FdcShiftWindows? windows)
    {
        var baseSoll = resolver.ModelFor(day)?.Sollstunden ?? 0;
        if (baseSoll > 0m)
        {
            // Each date counts as its percentage / 100. Example: 20 full days plus two half days
            // give 21 weighted workdays, so 168 h over them is 8 h = 28800 s.
            var availableWorkdays = (decimal)data.WorkdayPercentByDate
                .Where(kvp => kvp.Key.Year == day.Year && kvp.Key.Month == day.Month)
                .Sum(kvp => kvp.Value / 100m);
            if (availableWorkdays > 0m)
            {
                // Only the model target divided by weighted workdays is used. The shift windows
                // apply only when there is no positive target or no workday weight in the month.
                return baseSoll / availableWorkdays * 3600m;
            }
        }
        return windows?.TagStdSec ?? 0;
    }

    /// <summary>
    /// Adds the break-adjusted minutes of a computed stamp to the time areas. Each time area is
    /// a time window of the rounding rule; a window whose start lies after its end spans
    /// midnight.
    /// </summary>
    private static void AddTimeAreas(
        AttendanceTimeDB row, FdcShiftWindows windows, FdcRoundingRule rule,
        ref decimal area1, ref decimal area2, ref decimal area3)
    {
        var von = row.VonRechDat;
        var bis = row.BisRechDat;
        if (!von.HasValue || !bis.HasValue)
        {
            return;
        }

        // Window segments in seconds of day: (area, from, to), a wrapping window expands to
        // two segments.
        var segments = new List<(int Area, int From, int To)>();
        AddWindowSegments(segments, 1, rule.TimeArea1Window);
        AddWindowSegments(segments, 2, rule.TimeArea2Window);
        AddWindowSegments(segments, 3, rule.TimeArea3Window);
        if (segments.Count == 0)
        {
            return;
        }

        var stampFrom = (int)von.Value.TimeOfDay.TotalSeconds;
        var stampTo = (int)bis.Value.TimeOfDay.TotalSeconds;
        // A stamp crossing midnight expands to two segments.
        (int From, int To)[] stampSegments = von.Value.Date != bis.Value.Date
            ? [(stampFrom, 86400), (0, stampTo)]
            : [(stampFrom, stampTo)];

        foreach (var window in segments)
        {
            foreach (var stamp in stampSegments)
            {
                // Zero-length or reversed segments are skipped. Touching ends still pass and give
                // a zero-length overlap, which the minutes check drops.
                if (window.To <= window.From || stamp.From > window.To
                    || stamp.To < window.From)
                {
                    continue;
                }

                // Break-adjusted minutes of the overlap.
                var intersectionFrom = stamp.From < window.From ? window.From : stamp.From;
                var intersectionTo = Math.Min(stamp.To, window.To);
                var seconds = FdcTimeCalculator.BreakAdjustedDurationSec(
                    intersectionFrom, intersectionTo, windows, rule);
                // Whole seconds are converted to minutes by integer division, so partial minutes
                // of each overlap are dropped.
                var minutes = seconds / 60;
                if (minutes <= 0)
                {
                    continue;
                }

                switch (window.Area)
                {
                    case 1: area1 += minutes; break;
                    case 2: area2 += minutes; break;
                    default: area3 += minutes; break;
                }
            }
        }
    }

    private static void AddWindowSegments(List<(int, int, int)> target, int area, (int From, int To)? window)
    {
        if (window is not { } w)
        {
            return;
        }

        // Example: 22:00–06:00 becomes 79200–86400 and 0–21600. Equal start and end give one empty
        // segment that is later skipped.
        if (w.To < w.From)
        {
            target.Add((area, w.From, 86400));
            target.Add((area, 0, w.To));
        }
        else
        {
            target.Add((area, w.From, w.To));
        }
    }

    /// <summary>
    /// Overtime of a computed stamp past the model's "overtime 1" time of day (Ueber1Zeit):
    /// break-adjusted minutes from that time until the stamp's end.
    /// </summary>
    private static decimal LegacyOvertimeMinutes(
        PersonnelRuleWorkingTimeDB? model, AttendanceTimeDB row, FdcShiftWindows windows, FdcRoundingRule rule)
    {
        if (!TimeSpan.TryParse(model?.Ueber1Zeit?.Trim(), out var overtimeFrom)
            || overtimeFrom <= TimeSpan.Zero)
        {
            return 0m;
        }

        // Only the end's time of day is compared. A stamp ending past midnight at 01:00 counts as
        // ending before the threshold.
        if (row.BisRechDat is not { } bis || bis.TimeOfDay <= overtimeFrom)
        {
            return 0m;
        }

        var seconds = FdcTimeCalculator.BreakAdjustedDurationSec(
            (int)overtimeFrom.TotalSeconds, (int)bis.TimeOfDay.TotalSeconds, windows, rule);
        return seconds / 60m;
    }

    /// <summary>
    /// Lunch deduction: when the stamps of the day leave less than the planned lunch duration
    /// free within the lunch window of the day's shift, the shortfall is deducted (in hours).
    /// </summary>
    private static decimal LunchShortfallHours(
        List<AttendanceTimeDB> dayRows, Dictionary<string, ShiftDefinitionDB> shiftsById, string? dayShift)
    {
        var shift = dayShift != null ? shiftsById.GetValueOrDefault(dayShift) : null;
        if (shift is not { MittagVon: not null, MittagBis: not null, MittagDauer: not null })
        {
            return 0m;
        }

        var lunchFrom = (int)shift.MittagVon.Value.TimeOfDay.TotalSeconds;
        if (lunchFrom <= 0)
        {
            return 0m; // a break starting at 00:00 means no lunch break
        }
        var lunchTo = (int)shift.MittagBis.Value.TimeOfDay.TotalSeconds;

        var overlapSum = 0;
        foreach (var row in dayRows)
        {
            if (row.VonRechDat is not { } von || row.BisRechDat is not { } bis)
            {
                continue;
            }
            var from = (int)von.TimeOfDay.TotalSeconds;
            var to = (int)bis.TimeOfDay.TotalSeconds;
            // The lunch window is assumed not to cross midnight. A stamp crossing midnight gets to
            // before from and may give a negative overlap.
            if (from > lunchTo || to < lunchFrom)
            {
                continue;
            }
            // The overlap uses the time of day only.
            overlapSum += Math.Min(to, lunchTo) - Math.Max(from, lunchFrom);
        }

        // This is the free time inside the window. Example: with a 12:00–13:00 window, 40 min
        // overlap and a 30 min duration, 20 min are free, so 10 min = 0.1667 h are deducted.
        var undershot = lunchTo - lunchFrom - overlapSum;
        // The duration is stored as a time of day. Only its clock part counts.
        var durationSec = (int)shift.MittagDauer.Value.TimeOfDay.TotalSeconds;
        if (undershot >= durationSec)
        {
            return 0m;
        }
        return (durationSec - undershot) / 3600m;
    }

    /// <summary>
    /// Duration of a computed stamp in seconds: the time of day of the computed duration,
    /// floored to full minutes, otherwise the computed minutes.
    /// </summary>
    private static decimal RowDurationSeconds(AttendanceTimeDB row)
    {
        if (row.RechDauer is { } endTime)
        {
            // floored to full minutes
            var seconds = (int)endTime.TimeOfDay.TotalSeconds;
            // Example: 1 h 2 min 45 s is stored as 3765 s and becomes 3720 s.
            return seconds - seconds % 60;
        }
        return (row.RechDauerMin ?? 0m) * 60m;
    }

    /// <summary>
    /// Rounds half away from zero, so -0.5 minute becomes -1.
    /// </summary>
    private static int RoundedMinutes(decimal hours) => (int)Math.Round(hours * 60m, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Blank or whitespace-only values become null, which lets `??` and the null checks treat them
    /// as absent.
    /// </summary>
    private static string? Trim(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

}
