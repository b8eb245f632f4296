using BeasBusiness.Models.ExpirationDefinition;
using System;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions;

/// <summary>
/// Shelf life math for batch due dates.
/// </summary>
internal static class BatchExpiryRule
{
    /// <summary>
    /// End of month codes of an expiration definition that move the due date to the last day of its month.
    /// </summary>
    private const string EndOfMonthFlags = "JY1";

    /// <summary>
    /// The due date of the batch accepted on one transaction line, or nothing for a pair that enforces
    /// no shelf life.
    /// </summary>
    /// <remarks>
    /// A whole number of shelf life days above zero gives the date plus those days. Otherwise the due
    /// date comes from the expiration definition, if there is one. A date out of range gives nothing.
    /// </remarks>
    public static DateTime? ForItem(DateTime date, decimal? shelfLifeDays, ExpirationDefinitionTerms? definition)
    {
        try
        {
            return Compute(date, shelfLifeDays, definition);
        }
        catch (Exception ex) when (ex is ArgumentOutOfRangeException or OverflowException)
        {
            return null;
        }
    }

    private static DateTime? Compute(DateTime date, decimal? shelfLifeDays, ExpirationDefinitionTerms? definition)
    {
        // Fractions are dropped, so 2.9 days counts as 2; zero, null or negative days fall through
        // to the definition.
        var days = (long)Math.Truncate(shelfLifeDays ?? 0);
        if (days > 0) return date.Date.AddDays(days);

        if (definition is null) return null;

        // A missing code counts as empty, and the code is matched without regard to case or
        // surrounding spaces.
        var code = (definition.EndOfTheMonth ?? "").Trim().ToUpperInvariant();
        return Add(date,
            definition.Days ?? 0,
            definition.Months ?? 0,
            definition.Years ?? 0,
            code.Length > 0 && EndOfMonthFlags.Contains(code, StringComparison.Ordinal));
    }

    /// <summary>
    /// Years and months first, through the calendar, then days; the end of month flag moves the result
    /// to the last day of its month.
    /// </summary>
    public static DateTime Add(DateTime date, int days, int months, int years, bool endOfMonth)
    {
        // Months run before days: Jan 31 plus 1 month and 1 day gives Feb 28, then Mar 1 in a
        // non-leap year, while days first would give Mar 31.
        var day = date.Date.AddMonths(years * 12 + months).AddDays(days);

        // The end of month step runs after the days, so Jan 31 plus 1 day gives Feb 1 and then Feb
        // 28.
        return endOfMonth ? new DateTime(day.Year, day.Month, DateTime.DaysInMonth(day.Year, day.Month)) : day;
    }
}
