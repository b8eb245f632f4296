/*
 * Works out the effective shift, hour rule, wage type, valuation date and calculated times for one
 * person's attendance rows. The inputs are special shifts, dated working-time models, day
 * templates, shift definitions and rounding rules, all fixed at construction. Apply fills a row's
 * Rech fields: values stored on the row win, and missing ones are derived. ResolveShift tries
 * special shifts first, then the model in force on that day, then the person's first shift.
 * ResolveDay and ModelFor expose the same day-level lookup without a row. Dates are compared by
 * their date part, so dictionary keys must be midnight values.
 */
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ShiftDefinition;
using BeasBusiness.Services.Implementations.Entities.Personnel.Fdc;

namespace BeasBusiness.Services.Implementations.Entities.Personnel;

internal class AttendanceEffectiveValueResolver
{
    private readonly PersonnelDB person;
    private readonly List<PersonnelSpecialShiftDB> specialShifts;
    private readonly List<PersonnelRuleWorkingTimeDB> shiftModels;
    private readonly Dictionary<DateTime, string> dayTemplateByDate;
    private readonly Dictionary<string, ShiftDefinitionDB> shiftsById;
    private readonly FdcWorkHours workHours;
    private readonly Dictionary<string, FdcRoundingRule> rulesById;

    public AttendanceEffectiveValueResolver(
        PersonnelDB person,
        List<PersonnelSpecialShiftDB> specialShifts,
        List<PersonnelRuleWorkingTimeDB> shiftModels,
        Dictionary<DateTime, string> dayTemplateByDate,
        Dictionary<string, ShiftDefinitionDB> shiftsById,
        FdcWorkHours workHours,
        Dictionary<string, FdcRoundingRule> rulesById)
    {
        this.person = person;
        this.specialShifts = specialShifts;
        this.shiftModels = shiftModels;
        this.dayTemplateByDate = dayTemplateByDate;
        this.shiftsById = shiftsById;
        this.workHours = workHours;
        this.rulesById = rulesById;
    }

    public void Apply(AttendanceTimeDB row)
    {
        // Dauer is filled from DauerMin only when null, so the pass-through branch below still
        // copies a duration.
        row.Dauer ??= Mappings.Entities.Personnel.AttendanceMapper.DurationToDatetime(row.DauerMin);
        var day = row.VonDat.Date;
        var shift = Trimmed(row.SchichtId);
        // The computed shift is used only when the row carries no shift of its own.
        var computedShift = ResolveShift(day, row.VonDat.TimeOfDay);
        var resolvedShift = shift ?? computedShift;
        // Precedence is the row's rule, then the header of the row's own shift. After that, a row
        // with a shift falls back to the person's rule, while a row without one goes through the
        // model, computed-shift header and person chain.
        var resolvedRule = Trimmed(row.StdRglId)
            ?? HeaderRule(shift)
            ?? (shift != null ? Trimmed(person?.StdRglId) : ResolvePeriodRule(day, computedShift));

        row.RechSchichtId = resolvedShift;
        row.RechStdRglId = resolvedRule;
        row.RechWageType = Trimmed(row.WageType) ?? ResolveWageType(day, resolvedShift);
        row.BewertungDat = ResolveValuationDate(row.VonDat, resolvedShift);
        var windows = WindowsFor(day, resolvedShift);
        // rule stays null when no rule id was found or the id has no entry in rulesById.
        var rule = resolvedRule != null && rulesById.TryGetValue(resolvedRule, out var rounding) ? rounding : null;

        // Manual rows, rows without an end time, and rows lacking windows or a rounding rule keep
        // their raw times unchanged.
        if (Trimmed(row.Manuell) == "M" || !row.BisDat.HasValue || windows == null || rule == null)
        {
            row.VonRechDat = row.VonDat;
            row.BisRechDat = row.BisDat;
            row.RechDauer = row.Dauer;
            row.RechDauerMin = row.DauerMin;
            return;
        }

        var calculated = FdcTimeCalculator.Calculate(row.VonDat, row.BisDat.Value, windows, rule);
        row.VonRechDat = calculated.RechVon;
        row.BisRechDat = calculated.RechBis;
        // The duration is stored as a time of day on the start date: 27000 seconds gives 07:30 and
        // 450 minutes.
        row.RechDauer = calculated.RechVon.Date.AddSeconds(calculated.RechDauerSec);
        row.RechDauerMin = calculated.RechDauerSec / 60m;
    }

    public (string? ShiftId, string? RuleId) ResolveDay(DateTime day)
    {
        // Only the auto-recognized model types 6 and 8 look at this time; they pick the shift
        // whose window covers 00:01.
        var shift = ResolveShift(day.Date, new TimeSpan(0, 1, 0)); // Pass a dummy time since we just want the theoretical shift for this day
        return (shift, ResolvePeriodRule(day.Date, shift));
    }

    public PersonnelRuleWorkingTimeDB? ModelFor(DateTime day)
        => ShiftModelFor(day.Date);

    private FdcShiftWindows? WindowsFor(DateTime day, string? shiftId)
    {
        var template = dayTemplateByDate.GetValueOrDefault(day);
        return workHours.Find(template, shiftId)?.Windows;
    }

    private string? ResolveShift(DateTime day, TimeSpan clockIn)
    {
        // Ranges are inclusive, and a null DateTo means a single day. The earliest-starting
        // special shift with a non-blank shift id wins.
        var exception = specialShifts
            .Where(s => s.DatumId.Date <= day && day <= (s.DateTo ?? s.DatumId).Date)
            .OrderBy(s => s.DatumId)
            .Select(s => Trimmed(s.SchichtId))
            .FirstOrDefault(id => id != null);
        if (exception != null) return exception;

        var model = ShiftModelFor(day);
        var fromModel = model == null ? null : ShiftFromModel(model, day, clockIn);
        if (fromModel != null) return fromModel;

        return Trimmed(person?.Shift1Id);
    }

    /// <summary>
    /// Order is the model's rule, then the resolved shift's header rule, then the person's rule.
    /// </summary>
    private string? ResolvePeriodRule(DateTime day, string? resolvedShiftId)
        => Trimmed(ShiftModelFor(day)?.StdRglId)
           ?? HeaderRule(resolvedShiftId)
           ?? Trimmed(person?.StdRglId);

    private string? HeaderRule(string? shiftId)
        => shiftId != null && shiftsById.TryGetValue(shiftId, out var shift)
            ? Trimmed(shift.StdRglId)
            : null;

    private string? ResolveWageType(DateTime day, string? shiftId)
    {
        var template = dayTemplateByDate.GetValueOrDefault(day);
        var shiftType = workHours.Find(template, shiftId)?.WageType;
        return shiftType ?? Trimmed(person?.WageType);
    }

    private DateTime ResolveValuationDate(DateTime vonDat, string? shiftId)
    {
        if (shiftId == null || !shiftsById.TryGetValue(shiftId, out var header))
            return vonDat.Date; // Fallback

        var startTime = header.Berechnungab?.TimeOfDay;
        var type = header.Berechnungsdatum;

        // Type 1 moves a clock-in at or before Berechnungab to the previous day (start 06:00,
        // clock-in 05:45 counts for the day before). Type 2 moves one at or after it to the next
        // day (start 22:00, clock-in 22:10 counts for the following day).
        if (type == 1 && startTime.HasValue && vonDat.TimeOfDay <= startTime.Value)
            return vonDat.Date.AddDays(-1);
        
        if (type == 2 && startTime.HasValue && vonDat.TimeOfDay >= startTime.Value)
            return vonDat.Date.AddDays(1);

        return vonDat.Date;
    }

    private PersonnelRuleWorkingTimeDB? ShiftModelFor(DateTime day)
        => shiftModels
            .Where(m => m.VonDatum.Date <= day && (!m.BisDatum.HasValue || day <= m.BisDatum.Value.Date))
            .OrderByDescending(m => m.VonDatum)
            .FirstOrDefault();

    /// <summary>
    /// Any RglArt value not listed yields null, so ResolveShift falls back to the person's first
    /// shift.
    /// </summary>
    private string? ShiftFromModel(PersonnelRuleWorkingTimeDB model, DateTime day, TimeSpan clockIn)
        => model.RglArt switch
        {
            7 => WeekdayShift(model, day.DayOfWeek),
            3 => Trimmed(model.RglRotier1),
            4 or 5 or 10 => RotationShift(model, day),
            8 => AutoRecognizedShift(RotationSlots(model), clockIn),
            6 => AutoRecognizedShift(null, clockIn),
            _ => null
        };

    private string? RotationShift(PersonnelRuleWorkingTimeDB model, DateTime day)
    {
        var slots = new[]
        {
            Trimmed(model.RglRotier1) ?? Trimmed(person?.Shift1Id), Trimmed(model.RglRotier2), Trimmed(model.RglRotier3), Trimmed(model.RglRotier4)
        };
        // Type 4 gives 2 weeks, type 10 gives 4, type 5 gives 3. The cycle is then shortened while
        // its last slot is empty: type 10 with slots 3 and 4 empty becomes 2 weeks.
        var weeks = model.RglArt == 4 ? 2 : model.RglArt == 10 ? 4 : 3;
        if (weeks == 4 && slots[3] == null) weeks = 3;
        if (weeks == 3 && slots[2] == null) weeks = 2;
        if (weeks == 2 && slots[1] == null) weeks = 1;
        if (slots[0] == null) return null;

        // Without a rotation date the cycle is anchored on 1 January of the day's year.
        var start = (model.RglRotierDatum ?? new DateTime(day.Year, 1, 1)).Date;
        var index = FdcCalendarWeek.RotationIndex(day, start, weeks);
        // RotationIndex is treated as one-based here.
        return slots[index - 1];
    }

    private string? AutoRecognizedShift(IReadOnlyCollection<string>? allowedSlots, TimeSpan clockIn)
    {
        var allowed = allowedSlots == null
            ? null
            : new HashSet<string>(allowedSlots, StringComparer.OrdinalIgnoreCase);
        // Shifts are tried in order of recognition start, with missing starts last. The first one
        // whose window holds the clock-in wins, and allowed ids are matched case-insensitively.
        foreach (var shift in shiftsById.Values.OrderBy(s => s.BdeStart ?? DateTime.MaxValue))
        {
            var id = shift.SchichtId.Trim();
            if (allowed != null && !allowed.Contains(id)) continue;
            if (RecognitionWindowContains(shift, clockIn)) return id;
        }
        return null;
    }

    private static bool RecognitionWindowContains(ShiftDefinitionDB shift, TimeSpan clockIn)
    {
        if (!shift.BdeStart.HasValue || !shift.BdeEnde.HasValue) return false;

        var start = shift.BdeStart.Value.TimeOfDay;
        var end = shift.BdeEnde.Value.TimeOfDay;
        // A start after the end wraps past midnight: with 22:00 to 06:00, a 05:30 clock-in
        // matches.
        return start <= end
            ? clockIn >= start && clockIn <= end
            : clockIn >= start || clockIn <= end;
    }

    private static string? WeekdayShift(PersonnelRuleWorkingTimeDB model, DayOfWeek day) => day switch
    {
        DayOfWeek.Monday => Trimmed(model.RglMo),
        DayOfWeek.Tuesday => Trimmed(model.RglDi),
        DayOfWeek.Wednesday => Trimmed(model.RglMi),
        DayOfWeek.Thursday => Trimmed(model.RglDo),
        DayOfWeek.Friday => Trimmed(model.RglFr),
        DayOfWeek.Saturday => Trimmed(model.RglSa),
        _ => Trimmed(model.RglSo)
    };

    private static List<string> RotationSlots(PersonnelRuleWorkingTimeDB model)
        => NonEmpty(model.RglRotier1, model.RglRotier2, model.RglRotier3, model.RglRotier4);

    private static List<string> NonEmpty(params string?[] values)
        => values.Select(Trimmed).Where(v => v != null).Select(v => v!).ToList();

    /// <summary>
    /// Blank strings become null so the ?? chains above skip them.
    /// </summary>
    internal static string? Trimmed(string? value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
