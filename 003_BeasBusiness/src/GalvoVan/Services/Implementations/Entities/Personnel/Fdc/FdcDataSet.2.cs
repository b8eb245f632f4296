namespace BeasBusiness.Services.Implementations.Entities.Personnel.Fdc;

/// <summary>
/// Data for one analysis: personnel, related configuration, shift definitions and rounding rules
/// in dictionaries for lookup at row time.
/// </summary>
internal sealed class FdcDataSet
{
    public required BeasBusiness.Models.Personnel.PersonnelDB Person { get; init; }
    public required List<BeasBusiness.Models.Personnel.PersonnelSpecialShiftDB> SpecialShifts { get; init; }
    public required List<BeasBusiness.Models.Personnel.PersonnelRuleWorkingTimeDB> ShiftModels { get; init; }
    public required Dictionary<DateTime, string> DayTemplateByDate { get; init; }       // Normalized to .Date
    public required Dictionary<DateTime, decimal> WorkdayPercentByDate { get; init; }
    public required HashSet<DateTime> HolidayDates { get; init; }
    public required Dictionary<string, BeasBusiness.Models.ShiftDefinition.ShiftDefinitionDB> ShiftsById { get; init; }
    public required Dictionary<(string TemplateKey, string ShiftId), string> WageTypeByTemplateAndShift { get; init; }
    public required Dictionary<(string TemplateKey, string ShiftId), FdcShiftWindows> WindowsByTemplateAndShift { get; init; }
    public required Dictionary<string, FdcRoundingRule> RulesById { get; init; }

    public required List<BeasBusiness.Models.AbsenceTime.AbsenceTimeDB> Absences { get; init; }
    public required Dictionary<string, BeasBusiness.Models.AbsenceType.AbsenceTypeDB> AbsenceTypesById { get; init; }

    public required List<BeasBusiness.Models.ShiftDefinition.AttendanceTimeDB> AttendanceRows { get; init; }

    /// <summary>Resolve shift windows for the given day's template and shift. Null if there is no
    /// shift id, no day template, or no windows for that template and shift.</summary>
    public FdcShiftWindows? WindowsFor(DateTime day, string shiftId)
    {
        // Days are looked up by .Date to match the normalized keys of DayTemplateByDate; a day
        // without a template or with a null template returns null rather than throwing.
        if (shiftId == null || !DayTemplateByDate.TryGetValue(day.Date, out var templateKey) || templateKey is null) return null;
        // Windows are keyed by template and shift together, so the same shift can have different
        // windows under different day templates; a missing pair yields null.
        return WindowsByTemplateAndShift.GetValueOrDefault((templateKey, shiftId));
    }

    /// <summary>
    /// Build a resolver bound to this analysis' data set.
    /// </summary>
    public AttendanceEffectiveValueResolver CreateResolver() => new(
        person: Person,
        specialShifts: SpecialShifts,
        shiftModels: ShiftModels,
        dayTemplateByDate: DayTemplateByDate,
        shiftsById: ShiftsById,
        wageTypeByTemplateAndShift: WageTypeByTemplateAndShift,
        windowsByTemplateAndShift: WindowsByTemplateAndShift,
        rulesById: RulesById);
}
