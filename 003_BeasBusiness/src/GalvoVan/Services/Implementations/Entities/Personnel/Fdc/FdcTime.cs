namespace BeasBusiness.Services.Implementations.Entities.Personnel.Fdc;

using BeasBusiness.Models.PeriodRule;
using BeasBusiness.Models.ShiftDefinition;

/// <summary>
/// The Rech_Von / Rech_Bis / RechDauer quantities a daily record is
/// calculated to.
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

/// <summary>
/// Rounding parameters out of C_Periodenregel.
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

    /// <summary>
    /// Überstd1Ab .. Überstd3Ab — unused by the planned-time calculation.
    /// </summary>
    public decimal Overtime1FromHours { get;
        init { field = value; } }

    public decimal Overtime2FromHours { get;
        init { field = value; } }

    public decimal Overtime3FromHours { get;
        init { field = value; } }

    /// <summary>HolidayWorkDay = 1.</summary>
    public bool HolidayWorkday { get;
        init { field = value; } }

    /// <summary>
    /// The three surcharge clock windows, each (Von, Bis) in seconds of
    /// day: ZUSCHL2, ZUSCHL1 and ZUSCHL1b.
    /// </summary>
    public (int Von, int Bis)? TimeArea1Window { get;
        init { field = value; } }

    public (int Von, int Bis)? TimeArea2Window { get;
        init { field = value; } }

    public (int Von, int Bis)? TimeArea3Window { get;
        init { field = value; } }

    /// <summary>
    /// Null rule fields fall back to zero, so a missing tolerance or grid value switches that
    /// rounding step off rather than failing.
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
            rule.PauseStmp.GetValueOrDefault() != 0)
        {
            Overtime1FromHours = rule.Uberstd1Ab ?? 0,
            Overtime2FromHours = rule.Uberstd2Ab ?? 0,
            Overtime3FromHours = rule.Uberstd3Ab ?? 0,
            HolidayWorkday = rule.HolidayWorkDay.GetValueOrDefault() == 1,
            TimeArea1Window = ParseClockWindow(rule.Zuschl2Von, rule.Zuschl2Bis),
            TimeArea2Window = ParseClockWindow(rule.Zuschl1Von, rule.Zuschl1Bis),
            TimeArea3Window = ParseClockWindow(rule.Zuschl1bVon, rule.Zuschl1bBis),
        };
    }

    private static (int Von, int Bis)? ParseClockWindow(string? von, string? bis)
    {
        int vonSec = ParseClock(von);
        int bisSec = ParseClock(bis);
        // A window is kept when either bound parses to a nonzero time; a window whose Von and Bis
        // are both midnight or unparseable reads as none.
        return vonSec > 0 || bisSec > 0 ? (vonSec, bisSec) : null;
    }

    private static int ParseClock(string? value)
    {
        // Unparseable, null or blank text counts as 0 seconds, so "00:00" and garbage are
        // indistinguishable here.
        return TimeSpan.TryParse(value?.Trim(), out TimeSpan span)
            ? (int)span.TotalSeconds
            : 0;
    }
}

/// <summary>
/// Rounds a booked Von/Bis interval onto the shift grid, yielding the
/// planned Rech_Von / Rech_Bis span and the planned time in seconds.
///
/// Ported from BerechnePlanzeit in the Delphi program SrvFunGbl04.pas.
/// </summary>
/// <remarks>
/// Seconds of day are used throughout; the booked times are truncated
/// to the minute first, so the net time is always a whole number of
/// minutes.
/// </remarks>
internal static class FdcTimeCalculator
{
    /// <summary>Mirrors the Delphi kz_vollzeit switch.</summary>
    public const bool WholeMinuteMode = true;

    private const int DaySeconds = 86400;

    public static FdcCalculatedSpan Calculate(
        DateTime bookedVon,
        DateTime bookedBis,
        FdcShiftWindows w,
        FdcRoundingRule r)
    {
        // Start rounding runs first because the end rounding and the midnight checks compare
        // against the rounded start, not the booked one.
        int vonSec = RoundStart(TruncatedSecondsOfDay(bookedVon), w, r);

        // Keep the start-rounded Von; derive the end rounding from it.
        DateTime rechVon = Compose(bookedVon.Date, vonSec);

        (int bisSec, DateTime bisDate) = RoundEnd(rechVon, bookedBis, w, r);
        // Compose folds seconds at or past 86400 back into the given date, so the date returned by
        // RoundEnd decides which day Bis lands on.
        DateTime rechBis = Compose(bisDate, bisSec);

        int duration = Duration(rechVon, rechBis, w, r);

        return new FdcCalculatedSpan(rechVon, rechBis, duration);
    }

    /// <summary>
    /// Mirrors the first ShM_Kommen / ShM_Beginn / ShM_Arbeit block of
    /// BerechnePlanzeit.
    /// </summary>
    private static int RoundStart(int bookedVonSec, FdcShiftWindows w, FdcRoundingRule r)
    {
        int von = bookedVonSec;
        int anfVon = w.AnfVonSec;
        int anfBis = w.AnfBisSec;
        int endeVon = w.EndeVonSec;
        int endeBis = w.EndeBisSec;

        int tolBeg = r.TolZtBegMin * 60;
        int tolEnde = r.TolZtEndeMin * 60;
        int begNachRundung = r.BegNachRundungMin * 60;

        // BegNachRundung is off if Von plus that margin lands within it
        // past the full hour.
        if (begNachRundung > 0 && (von + begNachRundung) % 3600 <= begNachRundung)
        {
            begNachRundung = 0;
        }

        // A start window later in the day than the end window marks a shift that runs past
        // midnight.
        bool overnightShift = anfVon > endeVon;

        if (von <= anfBis && von >= anfVon - tolBeg)
        {
            // Arrived within the start window or the tolerance before it.
            if (r.BegVorKernztMin > 0 && anfBis > 1)
            {
                int t = anfBis;
                // Steps back from AnfBis in BegVorKernzt minutes until at or below Von, then takes
                // one step forward: for example AnfBis 06:00, grid 15, Von 05:50 gives 06:00.
                while (t - begNachRundung > von)
                {
                    t -= r.BegVorKernztMin * 60;
                }

                if (t != von)
                {
                    von = t + r.BegVorKernztMin * 60;
                }
            }
        }
        else
        {
            if (overnightShift)
            {
                // Move every grid-dependent quantity onto the later leg
                // of the overnight shift.
                if (von < anfVon)
                {
                    von += DaySeconds;
                }

                endeVon += DaySeconds;
                endeBis += DaySeconds;
            }

            if (von > anfBis && von < endeBis + tolEnde)
            {
                // After the start window, before shift end plus the
                // tolerance: snap up to the work-start rounding grid.
                if (r.BegWaehKernztMin > 0 && anfVon > 1)
                {
                    int t = anfVon;
                    // Steps up from AnfVon in BegWaehKernzt minutes until past Von: for example
                    // AnfVon 06:00, grid 15, Von 06:20 gives 06:30.
                    while (t - begNachRundung < von)
                    {
                        t += r.BegWaehKernztMin * 60;
                    }

                    if (t != von)
                    {
                        von = t;
                    }
                }

                // Back to a seconds-of-day value after the overnight shift moved Von onto the
                // later leg.
                if (von >= DaySeconds)
                {
                    von -= DaySeconds;
                }
            }
            else
            {
                // Outside every window: clamp to the start tolerance and
                // keep the value non-negative.
                if (von > DaySeconds)
                {
                    von -= DaySeconds;
                }

                if (von < anfVon - tolBeg)
                {
                    von = anfVon - tolBeg;
                }

                if (von < 0)
                {
                    von = 0;
                }
            }
        }

        // With unstamped breaks, a start inside a pause is moved to the
        // pause end.
        if (!r.BreaksAreStamped)
        {
            foreach ((int pauseVon, int pauseBis) in w.Pauses)
            {
                // Pauses are checked in list order; a pause end that falls inside a later pause
                // moves Von again.
                if (von >= pauseVon && von <= pauseBis)
                {
                    von = pauseBis;
                }
            }
        }

        return von;
    }

    /// <summary>
    /// Mirrors the ShM_Gehen / ShM_Ende / ShM_Feierabend block of
    /// BerechnePlanzeit. Returns the rounded end time and the date it
    /// falls on.
    /// </summary>
    private static (int BisSec, DateTime Date) RoundEnd(
        DateTime rechVon, DateTime bookedBis, FdcShiftWindows w, FdcRoundingRule r)
    {
        int von = TruncatedSecondsOfDay(rechVon);

        // Quirk: a booking of at most half a minute keeps its start time
        // on the end side too.
        if ((long)(bookedBis - rechVon).TotalSeconds <= 30)
        {
            return (von, rechVon.Date);
        }

        int anfVon = w.AnfVonSec;
        int endeVon = w.EndeVonSec;

        // Quirk: a shift end window starting on the last full minute of
        // the day is treated as the full day.
        if (endeVon == 86340)
        {
            endeVon = DaySeconds;
        }

        int endeBis = w.EndeBisSec;

        int shiftEnd = endeVon;
        int endeActiveBis = endeBis;

        int tolBeg = r.TolZtBegMin * 60;
        int tolEnde = r.TolZtEndeMin * 60;

        int bis = TruncatedSecondsOfDay(bookedBis);

        // Quirk: a booking ending before its start on the same day, on a
        // shift that does not run overnight, produces no rounding.
        if (von > bis && anfVon <= endeVon && rechVon.Date >= bookedBis.Date)
        {
            return (von, rechVon.Date);
        }

        int bisSecPlan = bis;

        if (anfVon > endeVon && von >= anfVon - tolBeg)
        {
            // Overnight shift, arrived within the start tolerance: the end
            // windows move onto the later leg, the day does not.
            shiftEnd = endeVon + DaySeconds;
            endeActiveBis = endeBis + DaySeconds;
            bisSecPlan = bis + DaySeconds;
        }
        else if (anfVon > endeVon && bis < endeVon && von < bis)
        {
            // Overnight shift, arrived early in the morning: the start
            // window is not applicable any more.
            anfVon = 0;
        }

        int endNachKernzt = 0;
        int rundungSec = 0;
        DateTime rechBisDay = bookedBis.Date;

        if (bis > anfVon - tolBeg && bis < endeVon)
        {
            // Left before the shift end window: round by the work-end grid.
            endNachKernzt = r.EndWaehKernztMin;
            rundungSec = endeVon;
        }
        else if (anfVon > endeVon)
        {
            // Overnight shift, not within the start tolerance.
            if (rechVon.Date < bookedBis.Date)
            {
                if (bis <= endeVon)
                {
                    endNachKernzt = r.EndWaehKernztMin;
                    rundungSec = endeVon;
                }
                else if (bis <= endeBis)
                {
                    endNachKernzt = r.EndNachKernztMin;
                    rundungSec = endeBis;
                }
                else if (bis <= endeBis + tolEnde)
                {
                    // Late but within tolerance after the end window.
                    endNachKernzt = r.EndNachKernztMin;
                    rundungSec = endeBis + tolEnde;
                }
                else
                {
                    endNachKernzt = 0;
                    bis = endeBis + tolEnde;
                }
            }
            else if (von < endeBis + tolEnde)
            {
                if (bis <= endeVon)
                {
                    endNachKernzt = r.EndWaehKernztMin;
                    rundungSec = endeVon;
                }
                else if (bis <= endeBis)
                {
                    endNachKernzt = r.EndNachKernztMin;
                    rundungSec = endeBis;
                }
                else if (bis <= endeBis + tolEnde)
                {
                    endNachKernzt = r.EndNachKernztMin;
                    rundungSec = endeBis + tolEnde;
                }
                else
                {
                    endNachKernzt = 0;
                    bis = endeBis + tolEnde;
                }
            }
            else if (bis >= anfVon)
            {
                endNachKernzt = r.EndWaehKernztMin;
                rundungSec = shiftEnd;
            }
            else
            {
                bis = von;
            }

            // Snap onto the work-end rounding grid anchored at the
            // rounding target.
            if (endNachKernzt > 1)
            {
                int grid = endNachKernzt * 60;
                // Ceiling over the gap from Bis to the target, so the result is the grid step at
                // or below Bis: target 14:00, grid 15, Bis 13:50 gives 13:45.
                int multiples = (int)Math.Ceiling((decimal)(rundungSec - bis) / grid);
                bis = rundungSec - (grid * multiples);
            }

            // Reset so the general grid pass below does not round a second time.
            endNachKernzt = 0;
            bisSecPlan = bis;
        }
        else if (bisSecPlan > anfVon - tolBeg && bis < shiftEnd)
        {
            endNachKernzt = r.EndWaehKernztMin;
            rundungSec = shiftEnd;
        }
        else if (bis >= endeVon && bis <= endeBis)
        {
            // Within the shift end window.
            rundungSec = endeBis;
            endNachKernzt = r.EndNachKernztMin;
        }
        else if (bis >= shiftEnd && bis <= endeActiveBis)
        {
            rundungSec = endeActiveBis;
            endNachKernzt = r.EndNachKernztMin;
        }
        else if (bis > endeBis && bis <= endeBis + tolEnde)
        {
            // After the shift end window, within the tolerance.
            endNachKernzt = r.EndNachGltztMin;
            rundungSec = endeBis + (r.EndNachGltztMin * 60) + tolEnde;
        }
        else if (bis > endeActiveBis && bis <= endeActiveBis + tolEnde)
        {
            endNachKernzt = r.EndNachGltztMin;
            rundungSec = endeActiveBis + (r.EndNachGltztMin * 60) + tolEnde;
        }
        else if (bis > endeBis + tolEnde)
        {
            bisSecPlan = endeBis + tolEnde;
        }
        else if (bisSecPlan > endeActiveBis + tolEnde)
        {
            bisSecPlan = endeActiveBis + tolEnde;
        }
        else if (endeVon <= 86340 && bis < von && rechVon.Date < bookedBis.Date)
        {
            // A booking ending on the next day is capped at shift end
            // plus the tolerance on the start day.
            bisSecPlan = endeVon + tolEnde;
            rechBisDay = rechVon.Date;
        }
        else
        {
            bisSecPlan = TruncatedSecondsOfDay(rechVon);
        }

        // An end booked at 23:59 is never grid-rounded; BreakAdjustedDurationSec later counts it
        // as midnight.
        if (bookedBis.Hour == 23 && bookedBis.Minute == 59)
        {
            endNachKernzt = 0;
        }

        if (endNachKernzt > 0)
        {
            int grid = endNachKernzt * 60;
            // Steps the target down in grid minutes until it is not past the planned end; the
            // result can fall below Von, which the next check catches.
            while (rundungSec > bisSecPlan)
            {
                rundungSec -= grid;
            }

            bis = rundungSec;

            if (bis < von && rechVon.Date == rechBisDay)
            {
                bis = von;
            }
        }
        else
        {
            bis = bisSecPlan;
        }

        // Strictly greater, so an end of exactly 86400 stays unreduced.
        if (bis > DaySeconds)
        {
            bis -= DaySeconds;
        }

        // Checked again after the overnight-day correction.
        if (bis < von && rechVon.Date == rechBisDay)
        {
            bis = von;
        }

        // With unstamped breaks, an end inside a pause is moved to the
        // pause start.
        if (!r.BreaksAreStamped && bis != von)
        {
            foreach ((int pauseVon, int pauseBis) in w.Pauses)
            {
                if (bis >= pauseVon && bis <= pauseBis)
                {
                    bis = pauseVon;
                }
            }
        }

        return (bis, rechBisDay);
    }

    /// <summary>
    /// Planned time in seconds for an existing rounded span. Pauses are
    /// subtracted only when PauseStmp = 0, because a stamped break must
    /// stay in the calculated time.
    /// </summary>
    private static int Duration(DateTime rechVon, DateTime rechBis, FdcShiftWindows w, FdcRoundingRule r)
    {
        return BreakAdjustedDurationSec(
            TruncatedSecondsOfDay(rechVon),
            TruncatedSecondsOfDay(rechBis),
            w,
            r);
    }

    /// <summary>
    /// Duration in seconds; when PauseStmp is off, a break inside the
    /// worked span is not part of the calculated time.
    /// </summary>
    public static int BreakAdjustedDurationSec(
        int vonSec, int bisSec, FdcShiftWindows w, FdcRoundingRule r)
    {
        int von = vonSec;
        int bis = bisSec;

        // Equal ends mean no time worked, never a full day.
        if (von == bis)
        {
            return 0;
        }

        // An end in the last minute of the day counts as midnight: 23:59 becomes 24:00.
        if (bis >= 86340 && bis < DaySeconds)
        {
            bis += 60;
        }

        // An end before the start is read as the next day.
        if (von > bis)
        {
            bis += DaySeconds;
        }

        int dauer = bis - von;

        if (!r.BreaksAreStamped)
        {
            foreach ((int pauseVon, int pauseBis) in w.Pauses)
            {
                int pausenVon = pauseVon;
                int pausenBis = pauseBis;

                if (pausenBis < pausenVon)
                {
                    pausenBis += DaySeconds;
                }
                else if (bis > DaySeconds && pausenVon < von)
                {
                    pausenVon += DaySeconds;
                    pausenBis += DaySeconds;
                }

                // A pause counts when either of its ends lies inside the span, and only the part
                // clipped to the span is subtracted.
                if ((pausenVon >= von && pausenVon <= bis)
                    || (pausenBis >= von && pausenBis <= bis))
                {
                    if (pausenVon < von)
                    {
                        pausenVon = von;
                    }

                    if (pausenBis > bis)
                    {
                        pausenBis = bis;
                    }

                    int overlap = pausenBis - pausenVon;

                    if (overlap > 0)
                    {
                        dauer -= overlap;
                    }
                }
            }
        }

        // Never negative, even if overlapping pauses subtract more than the span.
        return dauer < 0 ? 0 : dauer;
    }

    /// <summary>Truncates to the minute, then returns seconds of day.</summary>
    private static int TruncatedSecondsOfDay(DateTime value)
    {
        int secondsOfDay = (int)value.TimeOfDay.TotalSeconds;
        // Seconds are dropped: 08:05:42 gives 29100, that is 08:05:00.
        return secondsOfDay - (secondsOfDay % 60);
    }

    /// <summary>Composes a DateTime from a date and seconds of day.</summary>
    private static DateTime Compose(DateTime date, int secondsOfDay)
    {
        int s = secondsOfDay;

        if (s >= DaySeconds)
        {
            s -= DaySeconds;
        }

        if (s < 0)
        {
            // Negative input is clamped to midnight of the date.
            s = 0;
        }

        return date.AddSeconds(s);
    }
}
