/*
 * Turns a booked start and end into calculated times by snapping them to shift windows on minute
 * grids, then measures worked seconds net of unstamped pauses. Calculate runs three stages in
 * order: round the start, round the end against that already-rounded start, then measure between
 * the two results. All clock values are seconds since midnight. For shifts whose start window lies
 * later on the clock than their end window, later values are moved forward by 86400 and folded
 * back afterwards. FdcWorkHours finds a shift's windows, FdcRoundingRule supplies the minute
 * settings, and FdcCalculatedSpan carries the result.
 */
using BeasBusiness.Models.PeriodRule;

namespace BeasBusiness.Services.Implementations.Entities.Personnel.Fdc;

internal static class FdcTimeCalculator
{
    public const bool WholeMinuteMode = true;

    private const int DaySeconds = 86400;

    public static FdcCalculatedSpan Calculate(
        DateTime bookedVon,
        DateTime bookedBis,
        FdcShiftWindows w,
        FdcRoundingRule r)
    {
        // Seconds are dropped before rounding, so 07:57:42 enters as 07:57 (28620).
        var rechVonSec = RoundStart(TruncatedSecondsOfDay(bookedVon), w, r);
        // The start keeps the booked date; Compose folds any next-day value back and floors
        // negatives at 0.
        var rechVon = Compose(bookedVon.Date, rechVonSec);

        // The end is rounded against the calculated start, not the booked one, because it is
        // clamped so it never falls before that start.
        var (rechBisSec, rechBisDate) = RoundEnd(rechVon, bookedBis, w, r);
        var rechBis = Compose(rechBisDate, rechBisSec);

        var duration = Duration(rechVon, rechBis, w, r);
        return new FdcCalculatedSpan(rechVon, rechBis, duration);
    }

    /// <summary>
    /// Three cases. A start inside the start window, from AnfVon minus the tolerance to AnfBis,
    /// rounds up to a BegVorKernzt grid anchored at AnfBis. A later start, up to EndeBis plus the
    /// tolerance, rounds up to a BegWaehKernzt grid anchored at AnfVon. Any other start is clamped
    /// to no earlier than AnfVon minus the tolerance.
    /// </summary>
    private static int RoundStart(int bookedVonSec, FdcShiftWindows w, FdcRoundingRule r)
    {
        var von = bookedVonSec;

        var anfVon = w.AnfVonSec;
        var anfBis = w.AnfBisSec;
        var endeVon = w.EndeVonSec;
        var endeBis = w.EndeBisSec;

        var tolBeg = r.TolZtBegMin * 60;
        var tolEnd = r.TolZtEndeMin * 60;
        var beginRounding = r.BegNachRundungMin * 60;

        // The start rounding is skipped when the clock time falls within beginRounding seconds
        // before a full hour. With 5 minutes, 07:57 gives (28620+300)%3600 = 120 <= 300, so it is
        // not rounded.
        if (beginRounding > 0 && (von + beginRounding) % 3600 <= beginRounding)
        {
            beginRounding = 0;
        }

        // The start window lying after the end window on the clock marks a shift across midnight.
        var usesCrossMidnightShift = anfVon > endeVon;

        if (von <= anfBis && von >= anfVon - tolBeg)
        {
            // With AnfBis 08:00 (28800) and a 15-minute step, a start at 07:40 (27600) steps
            // 28800, 27900, 27000 and then becomes 27000+900 = 07:45. A start already on the grid
            // stays unchanged.
            if (r.BegVorKernztMin > 0 && anfBis > 1)
            {
                var rounded = anfBis;
                while (rounded - beginRounding > von)
                    rounded -= r.BegVorKernztMin * 60;

                if (rounded != von)
                    von = rounded + r.BegVorKernztMin * 60;
            }
        }
        else
        {
            if (usesCrossMidnightShift)
            {
                // Early-morning starts and the end window move one day forward so all comparisons
                // run on one continuous axis.
                if (von < anfVon)
                    von += DaySeconds;

                endeVon += DaySeconds;
                endeBis += DaySeconds;
            }

            if (von > anfBis && von < endeBis + tolEnd)
            {
                if (r.BegWaehKernztMin > 0 && anfVon > 1)
                {
                    // With AnfVon 08:00 and a 15-minute step, a start at 09:07 (32820) climbs to
                    // 33300, which is 09:15.
                    var rounded = anfVon;
                    while (rounded - beginRounding < von)
                        rounded += r.BegWaehKernztMin * 60;

                    if (rounded != von)
                        von = rounded;
                }

                // A start that moved into the next day is folded back to a clock time.
                if (von >= DaySeconds)
                    von -= DaySeconds;
            }
            else
            {
                if (von > DaySeconds)
                    von -= DaySeconds;

                // Starts earlier than the tolerance allows are pulled forward to AnfVon minus
                // TolZtBeg.
                if (von < anfVon - tolBeg)
                    von = anfVon - tolBeg;

                if (von < 0)
                    von = 0;
            }
        }

        if (!r.BreaksAreStamped)
        {
            // When pauses are not stamped, a start inside a pause, ends included, moves to that
            // pause's end.
            foreach (var (pauseVonSec, pauseBisSec) in w.Pauses)
            {
                if (von >= pauseVonSec && von <= pauseBisSec)
                    von = pauseBisSec;
            }
        }

        return von;
    }

    /// <summary>
    /// Returns the end's seconds of day together with the date it belongs to. Its date can differ
    /// from the booked end's date.
    /// </summary>
    private static (int BisSec, DateTime BisDate) RoundEnd(
        DateTime rechVon,
        DateTime bookedBis,
        FdcShiftWindows w,
        FdcRoundingRule r)
    {
        var rechVonSec = TruncatedSecondsOfDay(rechVon);

        // Ends no more than 30 seconds after the calculated start, or before it, collapse to a
        // zero-length span.
        if ((long)(bookedBis - rechVon).TotalSeconds <= 30)
        {
            return (rechVonSec, rechVon.Date);
        }

        var endeBis = w.EndeBisSec;
        var endeVon = w.EndeVonSec;

        // An end window starting at 23:59 is treated as midnight (86400).
        if (endeVon == 23 * 3600 + 59 * 60)
            endeVon = DaySeconds;

        var anfVon = w.AnfVonSec;

        var endeVonShifted = endeVon;
        var endeBisShifted = endeBis;

        var tolBeg = r.TolZtBegMin * 60;
        var tolEnd = r.TolZtEndeMin * 60;

        var bookedBisSec = TruncatedSecondsOfDay(bookedBis);

        // On a shift that stays within one day, an end whose clock time is before the start on the
        // same or an earlier date also gives zero length.
        if (rechVonSec > bookedBisSec && anfVon <= endeVon && rechVon.Date >= bookedBis.Date)
        {
            return (rechVonSec, rechVon.Date);
        }

        var operand = bookedBisSec;
        // A night shift started in its evening part needs the end window and the compared value
        // moved into the next day.
        if (anfVon > endeVon && rechVonSec >= anfVon - tolBeg)
        {
            endeVonShifted += DaySeconds;
            endeBisShifted += DaySeconds;
            operand += DaySeconds;
        }
        else if (anfVon > endeVon && bookedBisSec < endeVon && rechVonSec < bookedBisSec)
        {
            // For a night shift where both start and end lie in the morning part, the core time is
            // treated as starting at midnight.
            anfVon = 0;
        }

        var roundingMin = 0;
        var boundary = 0;
        var bisDate = bookedBis.Date;

        if (bookedBisSec > anfVon - tolBeg && bookedBisSec < endeVon)
        {
            roundingMin = r.EndWaehKernztMin;
            boundary = endeVon;
        }
        else if (anfVon > endeVon)
        {
            if (rechVon.Date < bookedBis.Date)
            {
                if (bookedBisSec <= endeVon)
                {
                    roundingMin = r.EndWaehKernztMin;
                    boundary = endeVon;
                }
                else if (bookedBisSec <= endeBis)
                {
                    roundingMin = r.EndNachKernztMin;
                    boundary = endeBis;
                }
                else if (bookedBisSec <= endeBis + tolEnd)
                {
                    roundingMin = r.EndNachKernztMin;
                    boundary = endeBis + tolEnd;
                }
                else
                {
                    roundingMin = 0;
                    // Ends past the end window plus its tolerance are capped there, unrounded.
                    bookedBisSec = endeBis + tolEnd;
                }
            }
            else if (rechVonSec < endeBis + tolEnd)
            {
                if (bookedBisSec <= endeVon)
                {
                    roundingMin = r.EndWaehKernztMin;
                    boundary = endeVon;
                }
                else if (bookedBisSec <= endeBis)
                {
                    roundingMin = r.EndNachKernztMin;
                    boundary = endeBis;
                }
                else if (bookedBisSec <= endeBis + tolEnd)
                {
                    roundingMin = r.EndNachKernztMin;
                    boundary = endeBis + tolEnd;
                }
                else
                {
                    roundingMin = 0;
                    bookedBisSec = endeBis + tolEnd;
                }
            }
            else if (bookedBisSec >= anfVon)
            {
                roundingMin = r.EndWaehKernztMin;
                boundary = endeVonShifted;
            }
            else
            {
                // An end outside every night-shift window collapses to the start.
                bookedBisSec = rechVonSec;
            }

            if (roundingMin > 1)
            {
                var step = roundingMin * 60;
                // Rounds down to the grid ending at the boundary. With boundary 06:00 (21600), end
                // 05:52 (21120) and a 900-second step, ceil(480/900) = 1 gives 20700, which is
                // 05:45.
                var steps = (int)Math.Ceiling((decimal)(boundary - bookedBisSec) / step);
                bookedBisSec = boundary - step * steps;
            }

            roundingMin = 0;
            operand = bookedBisSec;
        }
        else if (operand > anfVon - tolBeg && bookedBisSec < endeVonShifted)
        {
            // An end during core time rounds down on the EndWaehKernzt grid anchored at EndeVon.
            roundingMin = r.EndWaehKernztMin;
            boundary = endeVonShifted;
        }
        else if (bookedBisSec >= endeVon && bookedBisSec <= endeBis)
        {
            // An end inside the end window rounds on the EndNachKernzt grid anchored at EndeBis.
            boundary = endeBis;
            roundingMin = r.EndNachKernztMin;
        }
        else if (bookedBisSec >= endeVonShifted && bookedBisSec <= endeBisShifted)
        {
            boundary = endeBisShifted;
            roundingMin = r.EndNachKernztMin;
        }
        else if (bookedBisSec > endeBis && bookedBisSec <= endeBis + tolEnd)
        {
            roundingMin = r.EndNachGltztMin;
            // Inside the tolerance after EndeBis, the grid is anchored one EndNachGltzt step plus
            // the tolerance beyond EndeBis.
            boundary = endeBis + r.EndNachGltztMin * 60 + tolEnd;
        }
        else if (bookedBisSec > endeBisShifted && bookedBisSec <= endeBisShifted + tolEnd)
        {
            roundingMin = r.EndNachGltztMin;
            boundary = endeBisShifted + r.EndNachGltztMin * 60 + tolEnd;
        }
        else if (bookedBisSec > endeBis + tolEnd)
        {
            // Ends past the tolerance are capped at EndeBis plus TolZtEnde without rounding.
            operand = endeBis + tolEnd;
        }
        else if (operand > endeBisShifted + tolEnd)
        {
            operand = endeBisShifted + tolEnd;
        }
        else if (endeVon <= 86340 && bookedBisSec < rechVonSec && rechVon.Date < bookedBis.Date)
        {
            // An end on a later date but earlier on the clock than the start, for a shift ending
            // by 23:59, is capped at EndeVon plus the tolerance on the start's date.
            operand = endeVon + tolEnd;
            bisDate = rechVon.Date;
        }
        else
        {
            operand = TruncatedSecondsOfDay(rechVon);
        }

        // Ends booked at 23:59 are never rounded.
        if (bookedBis.Hour == 23 && bookedBis.Minute == 59)
            roundingMin = 0;

        if (roundingMin > 0)
        {
            var step = roundingMin * 60;
            // Steps the boundary down until it is not above the operand. With boundary 16:00
            // (57600), operand 15:52 (57120) and a 900-second step, the result is 56700, which is
            // 15:45.
            while (boundary > operand)
                boundary -= step;

            bookedBisSec = boundary;

            if (bookedBisSec < rechVonSec && rechVon.Date == bisDate)
                bookedBisSec = rechVonSec;
        }
        else
        {
            bookedBisSec = operand;
        }

        if (bookedBisSec > DaySeconds)
            bookedBisSec -= DaySeconds;

        // On the start's date, the end never falls before the start.
        if (bookedBisSec < rechVonSec && rechVon.Date == bisDate)
            bookedBisSec = rechVonSec;

        // When pauses are not stamped, an end inside a pause moves back to that pause's start.
        // Zero-length spans are left as they are.
        if (bookedBisSec != rechVonSec && !r.BreaksAreStamped)
        {
            foreach (var (pauseVonSec, pauseBisSec) in w.Pauses)
            {
                if (bookedBisSec >= pauseVonSec && bookedBisSec <= pauseBisSec)
                    bookedBisSec = pauseVonSec;
            }
        }

        return (bookedBisSec, bisDate);
    }

    private static int Duration(
        DateTime rechVon,
        DateTime rechBis,
        FdcShiftWindows w,
        FdcRoundingRule r)
    {
        var vonSec = TruncatedSecondsOfDay(rechVon);
        var bisSec = TruncatedSecondsOfDay(rechBis);

        return BreakAdjustedDurationSec(vonSec, bisSec, w, r);
    }

    /// <summary>
    /// Gives span seconds minus unstamped pause overlap. For 08:00–16:30 with a 12:00–12:30 pause,
    /// 30600 − 1800 = 28800.
    /// </summary>
    public static int BreakAdjustedDurationSec(
        int vonSec,
        int bisSec,
        FdcShiftWindows w,
        FdcRoundingRule r)
    {
        var von = vonSec;
        var bis = bisSec;

        if (von == bis)
            return 0;

        // An end at 23:59 counts as midnight, so the last minute is included.
        if (bis >= 86340 && bis < DaySeconds)
            bis += 60;

        // An end before the start means the span crosses midnight.
        if (von > bis)
            bis += DaySeconds;

        var seconds = bis - von;

        if (!r.BreaksAreStamped)
        {
            foreach (var pause in w.Pauses)
            {
                var pVon = pause.VonSec;
                var pBis = pause.BisSec;

                // A pause that crosses midnight has its end moved forward a day. In a span that
                // crosses midnight, a pause before the start belongs to the next day.
                if (pBis < pVon)
                    pBis += DaySeconds;
                else if (bis > DaySeconds && pVon < von)
                {
                    pVon += DaySeconds;
                    pBis += DaySeconds;
                }

                // A pause counts when either of its ends lies within the span. Only the clipped
                // overlap is subtracted.
                if ((pVon >= von && pVon <= bis) || (pBis >= von && pBis <= bis))
                {
                    if (pVon < von) pVon = von;
                    if (pBis > bis) pBis = bis;

                    var paus = pBis - pVon;

                    if (paus > 0)
                        seconds -= paus;
                }
            }
        }

        // The result is never negative.
        return seconds < 0 ? 0 : seconds;
    }

    /// <summary>
    /// Whole-minute seconds of day: 07:57:42 gives 28620.
    /// </summary>
    private static int TruncatedSecondsOfDay(DateTime value)
    {
        var sec = (int)value.TimeOfDay.TotalSeconds;

        return sec - sec % 60;
    }

    /// <summary>
    /// Builds the date plus a clock offset. Values of 86400 or more are reduced by one day and
    /// negatives become 0, so the date is never advanced.
    /// </summary>
    private static DateTime Compose(DateTime date, int secondsOfDay)
    {
        var result = secondsOfDay;

        if (result >= DaySeconds)
            result -= DaySeconds;

        if (result < 0)
            result = 0;

        return date.AddSeconds(result);
    }
}

/// <summary>
/// The shift's windows as seconds since midnight: the start window, the end window, up to three
/// pauses and three day-hour values.
/// </summary>
internal sealed class FdcShiftWindows
{
    internal const int DefaultTagStdSec = 28800;

    public FdcShiftWindows(
        int anfVonSec,
        int anfBisSec,
        int endeVonSec,
        int endeBisSec,
        IReadOnlyList<(int VonSec, int BisSec)> pauses,
        int tagStdSec,
        int tagStd2Sec = 0,
        int tagStd3Sec = 0)
    {
        AnfVonSec = anfVonSec;
        AnfBisSec = anfBisSec;
        EndeVonSec = endeVonSec;
        EndeBisSec = endeBisSec;
        Pauses = pauses;
        TagStdSec = tagStdSec;
        TagStd2Sec = tagStd2Sec;
        TagStd3Sec = tagStd3Sec;
    }

    public int AnfVonSec { get; }

    public int AnfBisSec { get; }

    public int EndeVonSec { get; }

    public int EndeBisSec { get; }

    public IReadOnlyList<(int VonSec, int BisSec)> Pauses { get; }

    public int TagStdSec { get; }

    public int TagStd2Sec { get; }

    public int TagStd3Sec { get; }

    /// <summary>
    /// Returns null unless all four window times are set. A pause is kept only when both of its
    /// ends exist. TagStd falls back to DefaultTagStdSec, TagStd2 to TagStd, and TagStd3 to
    /// TagStd2.
    /// </summary>
    public static FdcShiftWindows? From(BeasBusiness.Models.ShiftDefinition.ShiftWorkHourDB row)
    {
        if (!row.AnfVon.HasValue || !row.AnfBis.HasValue || !row.EndeVon.HasValue || !row.EndeBis.HasValue)
            return null;

        var pauses = new List<(int VonSec, int BisSec)>();
        AddPause(pauses, row.Pause1Von, row.Pause1Bis);
        AddPause(pauses, row.Pause2Von, row.Pause2Bis);
        AddPause(pauses, row.Pause3Von, row.Pause3Bis);

        var tagStd = row.TagStd.HasValue ? SecondsOfDay(row.TagStd) : DefaultTagStdSec;
        var tagStd2 = row.TagStd2.HasValue ? SecondsOfDay(row.TagStd2) : tagStd;
        var tagStd3 = row.TagStd3.HasValue ? SecondsOfDay(row.TagStd3) : tagStd2;

        return new FdcShiftWindows(
            SecondsOfDay(row.AnfVon.Value),
            SecondsOfDay(row.AnfBis.Value),
            SecondsOfDay(row.EndeVon.Value),
            SecondsOfDay(row.EndeBis.Value),
            pauses,
            tagStd,
            tagStd2,
            tagStd3);
    }

    private static void AddPause(List<(int, int)> pauses, DateTime? von, DateTime? bis)
    {
        if (von.HasValue && bis.HasValue)
            pauses.Add((SecondsOfDay(von.Value), SecondsOfDay(bis.Value)));
    }

    /// <summary>
    /// Only the time of day counts, and null gives 0.
    /// </summary>
    internal static int SecondsOfDay(DateTime? value)
        => value.HasValue ? (int)value.Value.TimeOfDay.TotalSeconds : 0;
}

internal sealed class FdcWorkHourEntry
{
    public FdcWorkHourEntry(FdcShiftWindows windows, string? wageType)
    {
        Windows = windows;
        WageType = wageType;
    }

    public FdcShiftWindows Windows { get; }

    public string? WageType { get; }
}

/// <summary>
/// Shift windows by day template and shift. Unknown shift returns null.
/// </summary>
internal sealed class FdcWorkHours
{
    /// <summary>
    /// Keyed by the trimmed, upper-cased template and shift.
    /// </summary>
    private readonly Dictionary<(string Tagmuster, string Schicht), FdcWorkHourEntry> byTemplateAndShift;
    /// <summary>
    /// Per shift, holds the entry with the ordinally smallest template key. It is used when no
    /// template matches.
    /// </summary>
    private readonly Dictionary<string, FdcWorkHourEntry> firstByShift;

    private FdcWorkHours(
        Dictionary<(string Tagmuster, string Schicht), FdcWorkHourEntry> byTemplateAndShift,
        Dictionary<string, FdcWorkHourEntry> firstByShift)
    {
        this.byTemplateAndShift = byTemplateAndShift;
        this.firstByShift = firstByShift;
    }

    /// <summary>
    /// Sorting by template before grouping makes First pick the smallest template for firstByShift.
    /// For duplicate template/shift pairs, the first row after the sort wins.
    /// </summary>
    public static FdcWorkHours From(IEnumerable<BeasBusiness.Models.ShiftDefinition.ShiftWorkHourDB> rows)
    {
        var normalized = rows
            .Select(w => (
                Template: Key(w.TagmusterId),
                Schicht: Key(w.SchichtId),
                Entry: new FdcWorkHourEntry(FdcShiftWindows.From(w), Trimmed(w.Wagetype))))
            .OrderBy(w => w.Template, StringComparer.Ordinal)
            .ToList();

        return new FdcWorkHours(
            normalized
                .GroupBy(w => (w.Template, w.Schicht))
                .ToDictionary(g => g.Key, g => g.First().Entry),
            normalized
                .GroupBy(w => w.Schicht)
                .ToDictionary(g => g.Key, g => g.First().Entry));
    }

    /// <summary>
    /// A blank shift gives null. An exact template match wins; otherwise the shift's fallback entry
    /// or null is returned. Matching ignores case and surrounding spaces.
    /// </summary>
    public FdcWorkHourEntry? Find(string? template, string shiftId)
    {
        if (string.IsNullOrWhiteSpace(shiftId))
            return null;

        var schicht = Key(shiftId);

        if (!string.IsNullOrWhiteSpace(template)
            && byTemplateAndShift.TryGetValue((Key(template), schicht), out var byTemplate))
            return byTemplate;

        return firstByShift.GetValueOrDefault(schicht);
    }

    private static string Key(string? value) => (value ?? string.Empty).Trim().ToUpperInvariant();

    private static string? Trimmed(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}

/// <summary>
/// Rounding and tolerance settings in minutes; the calculator multiplies them by 60.
/// </summary>
internal sealed class FdcRoundingRule
{
    public FdcRoundingRule(
        int tolZtBegMin,
        int tolZtEndeMin,
        int begVorKernztMin,
        int begWaehKernztMin,
        int begNachRundungMin,
        int endWaehKernztMin,
        int endNachKernztMin,
        int endNachGltztMin,
        bool breaksAreStamped)
    {
        TolZtBegMin = tolZtBegMin;
        TolZtEndeMin = tolZtEndeMin;
        BegVorKernztMin = begVorKernztMin;
        BegWaehKernztMin = begWaehKernztMin;
        BegNachRundungMin = begNachRundungMin;
        EndWaehKernztMin = endWaehKernztMin;
        EndNachKernztMin = endNachKernztMin;
        EndNachGltztMin = endNachGltztMin;
        BreaksAreStamped = breaksAreStamped;
    }

    public int TolZtBegMin { get; }

    public int TolZtEndeMin { get; }

    public int BegVorKernztMin { get; }

    public int BegWaehKernztMin { get; }

    public int BegNachRundungMin { get; }

    public int EndWaehKernztMin { get; }

    public int EndNachKernztMin { get; }

    public int EndNachGltztMin { get; }

    public bool BreaksAreStamped { get; }

    public decimal Overtime1FromHours { get; init; }

    public decimal Overtime2FromHours { get; init; }

    public decimal Overtime3FromHours { get; init; }

    public decimal? Overtime1Threshold { get; init; }

    public decimal? Overtime2Threshold { get; init; }

    public decimal? Overtime3Threshold { get; init; }

    public bool HolidayWorkday { get; init; }

    public (int VonSec, int BisSec)? TimeArea1Window { get; init; }

    public (int VonSec, int BisSec)? TimeArea2Window { get; init; }

    public (int VonSec, int BisSec)? TimeArea3Window { get; init; }

    /// <summary>
    /// Missing numbers become 0. Breaks count as stamped for any non-zero PauseStmp, and
    /// HolidayWorkday holds only for exactly 1. The Overtime thresholds keep null where the
    /// FromHours values use 0.
    /// </summary>
    public static FdcRoundingRule From(PeriodRuleDB rule)
    {
        return new FdcRoundingRule(
            rule.TolztBeg ?? 0,
            (int)(rule.TolztEnde ?? 0),
            rule.BegVorKernzt ?? 0,
            rule.BegWaehKernzt ?? 0,
            rule.BegNachRundung ?? 0,
            rule.EndWaehKernzt ?? 0,
            rule.EndNachKernzt ?? 0,
            rule.EndNachGltzt ?? 0,
            (rule.PauseStmp ?? 0) != 0)
        {
            Overtime1FromHours = rule.Uberstd1Ab ?? 0,
            Overtime2FromHours = rule.Uberstd2Ab ?? 0,
            Overtime3FromHours = rule.Uberstd3Ab ?? 0,
            Overtime1Threshold = rule.Uberstd1Ab,
            Overtime2Threshold = rule.Uberstd2Ab,
            Overtime3Threshold = rule.Uberstd3Ab,
            HolidayWorkday = (rule.HolidayWorkDay ?? 0) == 1,
            TimeArea1Window = ParseClockWindow(rule.Zuschl2Von, rule.Zuschl2Bis),
            TimeArea2Window = ParseClockWindow(rule.Zuschl1Von, rule.Zuschl1Bis),
            TimeArea3Window = ParseClockWindow(rule.Zuschl1bVon, rule.Zuschl1bBis),
        };
    }

    private static (int VonSec, int BisSec)? ParseClockWindow(string von, string bis)
    {
        var vonSec = ParseClock(von);
        var bisSec = ParseClock(bis);

        // A window is null when both ends parse to 0 or fail to parse, so 00:00–00:00 counts as
        // absent.
        return vonSec > 0 || bisSec > 0 ? (vonSec, bisSec) : null;
    }

    private static int ParseClock(string value)
    {
        // Text that does not parse yields 0.
        if (!TimeSpan.TryParse(value?.Trim(), out var ts))
            return 0;

        return (int)ts.TotalSeconds;
    }
}

/// <summary>
/// Calculated start, end and net duration in seconds.
/// </summary>
internal sealed class FdcCalculatedSpan
{
    public FdcCalculatedSpan(DateTime rechVon, DateTime rechBis, int rechDauerSec)
    {
        RechVon = rechVon;
        RechBis = rechBis;
        RechDauerSec = rechDauerSec;
    }

    public DateTime RechVon { get; }

    public DateTime RechBis { get; }

    public int RechDauerSec { get; }
}
