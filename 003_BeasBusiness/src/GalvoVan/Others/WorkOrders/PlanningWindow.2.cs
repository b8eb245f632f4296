namespace BeasBusiness.Others.WorkOrders;

/// <summary>
/// Allowed window for hand-entered planning dates: today minus <see cref="Years"/> years
/// through today plus <see cref="Years"/> years. The window is relative, not absolute,
/// since planning dates are typically near "now".
/// </summary>
internal static class PlanningWindow
{
    internal const int Years = 10;

    // Planning dates arrive from browser grids that may serialise a local date slightly
    // off UTC midnight; allow one day of clock skew so a same-day value is never rejected
    // on one side of the wire.
    private static readonly TimeSpan ClockSkewAllowance = TimeSpan.FromDays(1);

    /// <summary>
    /// True only when the local calendar day actually changes between the stored value and
    /// the incoming one (either may be null).
    /// </summary>
    /// <remarks>
    /// Datetimekind coercion guard: the UI grid echoes the date back as a DateTimeKind.Utc
    /// value that represents a local date. This method compares by local calendar day, not
    /// instant, so it stays correct regardless of coercion direction.
    /// </remarks>
    internal static bool DayChanged(DateTime? stored, DateTime? incoming)
    {
        // Comparing .Date drops the time but keeps the Kind, so two values on the same calendar
        // day count as unchanged. Null against null is unchanged, while null against a value is a
        // change.
        var s = stored?.Date;
        var i = incoming?.Date;
        return s != i;
    }

    /// <summary>
    /// Validates the incoming value only when the field changed (see <see cref="DayChanged"/>).
    /// Returns true when validation ran. Use for an event date the caller does not rewrite.
    /// </summary>
    internal static bool ValidateIfChanged(DateTime? stored, DateTime? incoming, string fieldName)
    {
        // An unchanged day skips validation, so a stored date already outside the window can be
        // saved again without error.
        if (!DayChanged(stored, incoming)) return false;
        Validate(incoming, fieldName);
        return true;
    }

    /// <summary>
    /// Throws <see cref="ArgumentException"/> when <paramref name="date"/> is outside the
    /// window. A null date passes (nothing to validate). Not for derived/adjusted dates —
    /// callers recompute those from inputs that were already validated here.
    /// </summary>
    internal static void Validate(DateTime? date, string fieldName)
    {
        if (date is null) return;

        var today = DateTime.Today;
        // AddYears moves 29 February to 28 February in a non-leap target year, and the one-day
        // allowance is applied after that.
        var min = today.AddYears(-Years) - ClockSkewAllowance;
        var max = today.AddYears(Years) + ClockSkewAllowance;

        // Only the calendar day is compared, so any time of day on a boundary date passes. With
        // today as 15 March 2025, min is 14 March 2015 and max is 16 March 2035, both inclusive.
        if (date.Value.Date < min || date.Value.Date > max)
            throw new ArgumentException($"{fieldName} must lie within {Years} years of today.");
    }
}
