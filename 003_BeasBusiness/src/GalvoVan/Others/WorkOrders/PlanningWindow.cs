using System;

namespace BeasBusiness.Others.WorkOrders;

/// <summary>
/// The planning horizon: schedule dates must lie within 10 years of today,
/// past or future. A date outside it is rejected rather than clamped.
/// </summary>
internal static class PlanningWindow
{
    /// <summary>The planning horizon, in years.</summary>
    internal const int Years = 10;

    /// <summary>Slack either side of the horizon, so a date sitting exactly on a
    /// boundary is not read as out of range.</summary>
    private static readonly TimeSpan ClockSkewAllowance = TimeSpan.FromDays(1);

    /// <summary>
    /// Whether an incoming value actually moves the stored one, comparing whole
    /// days and treating null as a position of its own.
    /// </summary>
    internal static bool DayChanged(DateTime? stored, DateTime? incoming)
    {
        DateTime? storedDay  = stored?.Date;
        DateTime? incomingDay = incoming?.Date;
        // Both null means no change; one null and one set always counts as a change, so clearing a
        // date or setting a first one is reported. The value comparison only runs when both have a
        // value.
        return storedDay.HasValue != incomingDay.HasValue
            || (storedDay.HasValue && storedDay.Value != incomingDay.Value);
    }

    /// <summary>
    /// Validates an incoming date only when it changes the stored one, and
    /// reports whether it did.
    /// </summary>
    internal static bool ValidateIfChanged(DateTime? stored, DateTime? incoming, string fieldName)
    {
        // An unchanged day skips the horizon check, so a stored date that has since drifted
        // outside the window can still be saved again untouched.
        if (!DayChanged(stored, incoming)) return false;
        Validate(incoming, fieldName);
        return true;
    }

    /// <summary>
    /// Throws when the date lies outside the horizon around today. A null date
    /// is accepted.
    /// </summary>
    internal static void Validate(DateTime? date, string fieldName)
    {
        if (!date.HasValue) return;
        var today = DateTime.Today;
        // With today 2025-03-10 the range runs 2015-03-09 to 2035-03-11, both ends inclusive.
        var earliest = today.AddYears(-Years) - ClockSkewAllowance;
        var latest   = today.AddYears(Years) + ClockSkewAllowance;
        if (date.Value.Date < earliest || date.Value.Date > latest)
            throw new ArgumentException($"{fieldName} must lie within {Years} years of today.");
    }
}
