/*
 * Gathers all the data one evaluation reads for one employee and period into a single object. The
 * dates, shifts and rules are then used as lookups, so later steps query nothing again. WindowsFor
 * and CreateResolver both read the same day templates and work hours.
 */
using System;
using System.Collections.Generic;
using BeasBusiness.Models.AbsenceTime;
using BeasBusiness.Models.AbsenceType;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ShiftDefinition;

namespace BeasBusiness.Services.Implementations.Entities.Personnel.Fdc;

/// <summary>
/// Everything the evaluation reads, fetched once per employee and period.
/// </summary>
internal sealed class FdcDataSet
{
    public required PersonnelDB Person { get; init; }
    public required List<PersonnelSpecialShiftDB> SpecialShifts { get; init; }
    public required List<PersonnelRuleWorkingTimeDB> ShiftModels { get; init; }
    public required Dictionary<DateTime, string> DayTemplateByDate { get; init; }
    public required Dictionary<DateTime, decimal> WorkdayPercentByDate { get; init; }
    public required HashSet<DateTime> HolidayDates { get; init; }
    public required Dictionary<string, ShiftDefinitionDB> ShiftsById { get; init; }
    public required FdcWorkHours WorkHours { get; init; }
    public required Dictionary<string, FdcRoundingRule> RulesById { get; init; }
    public required List<AbsenceTimeDB> Absences { get; init; }
    public required Dictionary<string, AbsenceTypeDB> AbsenceTypesById { get; init; }
    public required List<AttendanceTimeDB> AttendanceRows { get; init; }

    /// <summary>
    /// The time part is dropped so any moment of the day hits the date key. A day without a
    /// template passes null into WorkHours.Find, and the ?. gives null windows when nothing
    /// matches.
    /// </summary>
    public FdcShiftWindows? WindowsFor(DateTime day, string shiftId)
        => WorkHours.Find(DayTemplateByDate.GetValueOrDefault(day.Date), shiftId)?.Windows;

    /// <summary>
    /// A new resolver is built on each call, from the person, shift and rule data only. Absences,
    /// attendance rows, holidays and workday percentages are not handed to it.
    /// </summary>
    public AttendanceEffectiveValueResolver CreateResolver()
        => new(Person, SpecialShifts, ShiftModels, DayTemplateByDate, ShiftsById, WorkHours, RulesById);
}
