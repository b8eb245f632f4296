/*
 * Works out, for one person's attendance rows, the effective shift, rounding rule, wage type and
 * valuation date, then computes rounded clock-in, clock-out and duration. The constructor receives
 * lookup tables built elsewhere, and the code shown only reads them. Apply writes every result
 * onto the row in place. Values already set on the row take precedence over resolved ones. A shift
 * is resolved from special shifts first, then from the shift model active on the day, then from
 * the person's default shift.
 */
using BeasBusiness.Mappings.Entities.Personnel;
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
    private readonly Dictionary<(string TemplateId, string ShiftId), string> wageTypeByTemplateAndShift;
    private readonly Dictionary<(string TemplateId, string ShiftId), FdcShiftWindows> windowsByTemplateAndShift;
    private readonly Dictionary<string, FdcRoundingRule> rulesById;

    public AttendanceEffectiveValueResolver(
        PersonnelDB person,
        List<PersonnelSpecialShiftDB> specialShifts,
        List<PersonnelRuleWorkingTimeDB> shiftModels,
        Dictionary<DateTime, string> dayTemplateByDate,
        Dictionary<string, ShiftDefinitionDB> shiftsById,
        Dictionary<(string TemplateId, string ShiftId), string> wageTypeByTemplateAndShift,
        Dictionary<(string TemplateId, string ShiftId), FdcShiftWindows> windowsByTemplateAndShift,
        Dictionary<string, FdcRoundingRule> rulesById)
    {
        this.person = person;
        this.specialShifts = specialShifts;
        this.shiftModels = shiftModels;
        this.dayTemplateByDate = dayTemplateByDate;
        this.shiftsById = shiftsById;
        this.wageTypeByTemplateAndShift = wageTypeByTemplateAndShift;
        this.windowsByTemplateAndShift = windowsByTemplateAndShift;
        this.rulesById = rulesById;
    }

    /// <summary>
    /// Fill the effective shift, rule, wage type and valuation date, and calculate rounded times unless the row is manual or lacks windows or a rule.
    /// </summary>
    public void Apply(AttendanceTimeDB row)
    {
        // Dauer is filled from DauerMin when it is missing, so the unrounded path below can copy a
        // value into RechDauer.
        if (!row.Dauer.HasValue)
        {
            row.Dauer = AttendanceMapper.DurationToDatetime(row.DauerMin);
        }

        DateTime day = row.VonDat.Date;
        // The clock-in time of day matters only for the auto-recognizing model types (RglArt 6 and
        // 8). Every other type resolves by date alone.
        string? shiftId = Trimmed(row.SchichtId) ?? ResolveShift(day, row.VonDat.TimeOfDay);
        string? ruleId = Trimmed(row.StdRglId) ?? ResolvePeriodRule(day);
        row.RechSchichtId = shiftId;
        row.RechStdRglId = ruleId;
        row.RechWageType = Trimmed(row.WageType) ?? ResolveWageType(day, shiftId);
        row.BewertungDat = ResolveValuationDate(row.VonDat, shiftId);
        FdcShiftWindows? windows = WindowsFor(day, shiftId);
        // A rule is used only when an id exists and rulesById contains it. An unknown id counts
        // the same as no rule.
        FdcRoundingRule? rule = ruleId is not null && rulesById.GetValueOrDefault(ruleId) is FdcRoundingRule r ? r : null;
        // Rows marked "M", rows with no end time, days with no windows for the template and shift,
        // and rows without a usable rule keep their raw times and durations unchanged.
        if (Trimmed(row.Manuell) == "M" || row.BisDat is null || windows is null || rule is null)
        {
            row.VonRechDat = row.VonDat;
            row.BisRechDat = row.BisDat;
            row.RechDauer = row.Dauer;
            row.RechDauerMin = row.DauerMin;
            return;
        }
        FdcCalculatedSpan span = FdcTimeCalculator.Calculate(row.VonDat, row.BisDat.Value, windows, rule);
        row.VonRechDat = span.RechVon;
        row.BisRechDat = span.RechBis;
        // The duration is stored as a time on the rounded start date. For example, 27000 seconds
        // becomes 07:30 on that date, and RechDauerMin becomes 450.
        row.RechDauer = span.RechVon.Date.AddSeconds(span.RechDauerSec);
        row.RechDauerMin = span.RechDauerSec / 60m;
    }

    /// <summary>
    /// Resolve the shift/rule for one calendar day.
    /// </summary>
    public (string? ShiftId, string? RuleId) ResolveDay(DateTime day)
    {
        // A clock-in of 00:01 is passed, so auto-recognizing models pick the first shift whose
        // recognition window contains 00:01.
        return (ResolveShift(day.Date, TimeSpan.FromMinutes(1)), ResolvePeriodRule(day.Date));
    }

    public PersonnelRuleWorkingTimeDB? ModelFor(DateTime day) => ShiftModelFor(day.Date);

    private FdcShiftWindows? WindowsFor(DateTime day, string? shiftId)
    {
        // Windows need both a day template and a shift. The lookup key is the day exactly as
        // passed, so callers pass a date with no time part.
        if (shiftId is null ||
            !dayTemplateByDate.TryGetValue(day, out string? templateId) ||
            templateId is null)
        {
            return null;
        }

        return windowsByTemplateAndShift.GetValueOrDefault((templateId, shiftId));
    }

    private string? ResolveShift(DateTime day, TimeSpan clockIn)
    {
        // Special shifts covering the day are searched. A missing DateTo makes the entry cover
        // only DatumId. The entry with the latest start wins, but entries with a blank shift id
        // are skipped, so an older covering entry can still apply.
        string? special = specialShifts
            .Where(s => s.DatumId.Date <= day && day <= (s.DateTo ?? s.DatumId).Date)
            .OrderByDescending(s => s.DatumId)
            .Select(s => Trimmed(s.SchichtId))
            .FirstOrDefault(id => id is not null);

        if (special is not null)
        {
            return special;
        }

        PersonnelRuleWorkingTimeDB? model = ShiftModelFor(day);
        string? fromModel = model is null ? null : ShiftFromModel(model, day, clockIn);
        // The person's Shift1Id is used when no model is active or the model yields no shift.
        return fromModel ?? Trimmed(person?.Shift1Id);
    }

    private string? ResolvePeriodRule(DateTime day)
    {
        // A rule set on the active model overrides the person's rule. A blank value on the model
        // falls through to the person's rule.
        return Trimmed(ShiftModelFor(day)?.StdRglId) ?? Trimmed(person?.StdRglId);
    }

    private string? ResolveWageType(DateTime day, string? shiftId)
    {
        // The wage type comes from the template-and-shift table when the day has a template.
        // Otherwise it falls back to the person's wage type.
        if (shiftId is not null &&
            dayTemplateByDate.TryGetValue(day, out string? templateId) &&
            templateId is not null &&
            wageTypeByTemplateAndShift.GetValueOrDefault((templateId, shiftId)) is string wage &&
            wage is not null)
        {
            return wage;
        }

        return Trimmed(person?.WageType);
    }

    /// <summary>
    /// Berechnungsdatum 1 moves a clock-in at or before the shift's cutoff to the previous day.
    /// Value 2 moves a clock-in at or after the cutoff to the next day. For example, with cutoff
    /// 06:00 and value 1, a clock-in at 05:30 on the 10th is valued on the 9th.
    /// </summary>
    private DateTime ResolveValuationDate(DateTime vonDat, string? shiftId)
    {
        if (shiftId is null || !shiftsById.TryGetValue(shiftId, out ShiftDefinitionDB? shift))
        {
            return vonDat.Date;
        }

        TimeSpan? cutoff = shift.Berechnungab?.TimeOfDay;
        if (cutoff is not null && shift.Berechnungsdatum == 1 && vonDat.TimeOfDay <= cutoff.Value)
        {
            return vonDat.Date.AddDays(-1);
        }

        if (cutoff is not null && shift.Berechnungsdatum == 2 && vonDat.TimeOfDay >= cutoff.Value)
        {
            return vonDat.Date.AddDays(1);
        }

        return vonDat.Date;
    }

    private PersonnelRuleWorkingTimeDB? ShiftModelFor(DateTime day)
    {
        // A model is active when VonDatum is on or before the day and BisDatum is unset or on or
        // after it. If models overlap, the one with the latest start wins.
        return shiftModels
            .Where(m => m.VonDatum.Date <= day && (!m.BisDatum.HasValue || day <= m.BisDatum.Value.Date))
            .OrderByDescending(m => m.VonDatum)
            .FirstOrDefault();
    }

    private string? ShiftFromModel(PersonnelRuleWorkingTimeDB model, DateTime day, TimeSpan clockIn)
    {
        // Unlisted RglArt values give null, which makes ResolveShift fall back to the person's
        // default shift.
        return model.RglArt switch
        {
            7 => WeekdayShift(model, day.DayOfWeek),
            3 => Trimmed(model.RglRotier1),
            4 or 5 or 10 => RotationShift(model, day),
            8 => AutoRecognizedShift(RotationSlots(model), clockIn),
            6 => AutoRecognizedShift(null, clockIn),
            _ => null
        };
    }

    private string? RotationShift(PersonnelRuleWorkingTimeDB model, DateTime day)
    {
        string?[] slots = [Trimmed(model.RglRotier1) ?? Trimmed(person?.Shift1Id), Trimmed(model.RglRotier2), Trimmed(model.RglRotier3), Trimmed(model.RglRotier4)];
        // RglArt 4 rotates over 2 slots, 10 over 4, and 5 over 3. The period then shrinks while
        // the last slot is empty. For example, RglArt 10 with slots A, B, empty, empty goes 4,
        // then 3, then 2.
        int period = model.RglArt == 4 ? 2 : model.RglArt == 10 ? 4 : 3;
        if (period == 4 && slots[3] is null)
        {
            period = 3;
        }
        if (period == 3 && slots[2] is null)
        {
            period = 2;
        }
        if (period == 2 && slots[1] is null)
        {
            period = 1;
        }
        if (slots[0] is null)
        {
            return null;
        }
        // Without RglRotierDatum, the rotation counts from 1 January of the day's year. The index
        // from RotationIndex is treated as 1-based.
        DateTime start = (model.RglRotierDatum ?? new DateTime(day.Year, 1, 1)).Date;
        int index = FdcCalendarWeek.RotationIndex(day, start, period);
        return slots[index - 1];
    }

    private string? AutoRecognizedShift(IReadOnlyCollection<string>? allowedSlots, TimeSpan clockIn)
    {
        // Allowed ids are compared case-insensitively. A null list means any shift may be
        // recognized.
        HashSet<string>? allowed = allowedSlots is null ? null : new HashSet<string>(allowedSlots, StringComparer.OrdinalIgnoreCase);
        // Shifts are tried in order of recognition start, with shifts lacking a start tried last.
        // The first window that contains the clock-in wins.
        foreach (ShiftDefinitionDB shift in shiftsById.Values.OrderBy(s => s.BdeStart ?? DateTime.MaxValue))
        {
            string id = shift.SchichtId.Trim();
            if ((allowed is null || allowed.Contains(id)) && RecognitionWindowContains(shift, clockIn))
            {
                return id;
            }
        }
        return null;
    }

    private static bool RecognitionWindowContains(ShiftDefinitionDB shift, TimeSpan clockIn)
    {
        // A shift without both recognition times can never be recognized.
        if (!shift.BdeStart.HasValue || !shift.BdeEnde.HasValue)
        {
            return false;
        }
        TimeSpan start = shift.BdeStart.Value.TimeOfDay;
        TimeSpan end = shift.BdeEnde.Value.TimeOfDay;
        // Both ends of the window are inclusive. When the start is later than the end, the window
        // crosses midnight: for example, 22:00 to 06:00 contains both 23:00 and 05:00.
        return start <= end ? clockIn >= start && clockIn <= end : clockIn >= start || clockIn <= end;
    }

    private static string? WeekdayShift(PersonnelRuleWorkingTimeDB model, DayOfWeek day)
    {
        // Sunday is handled by the default branch.
        return day switch
        {
            DayOfWeek.Monday => Trimmed(model.RglMo),
            DayOfWeek.Tuesday => Trimmed(model.RglDi),
            DayOfWeek.Wednesday => Trimmed(model.RglMi),
            DayOfWeek.Thursday => Trimmed(model.RglDo),
            DayOfWeek.Friday => Trimmed(model.RglFr),
            DayOfWeek.Saturday => Trimmed(model.RglSa),
            _ => Trimmed(model.RglSo)
        };
    }

    private static List<string> RotationSlots(PersonnelRuleWorkingTimeDB model)
    {
        // Blank slots are dropped. If all four are blank, RglArt 8 gets an empty allowed set,
        // recognizes nothing, and falls back to the person's default shift.
        return NonEmpty(model.RglRotier1, model.RglRotier2, model.RglRotier3, model.RglRotier4);
    }

    private static List<string> NonEmpty(params string?[] values)
    {
        return [.. values.Select(Trimmed).Where(v => v is not null).Select(v => v!)];
    }

    internal static string? Trimmed(string? value)
    {
        // Whitespace-only input becomes null, so the ?? chains in this class treat blank fields as
        // missing.
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
