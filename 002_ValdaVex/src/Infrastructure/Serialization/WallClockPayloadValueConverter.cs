/*
 * Intercepts OData payload values so that date-time-offset strings with no zone are read as UTC;
 * any other value goes to the base converter unchanged.
 */
using System.Text.RegularExpressions;
using Microsoft.OData;
using Microsoft.OData.Edm;

namespace ValdaVex.Infrastructure.Serialization;

/// <summary>
/// Reads timezone-less date-time values as UTC instants. A date-time-offset payload value without an
/// offset (for example <c>2025-01-15T10:07:37</c>) or a bare date is normalized to a Z-suffixed UTC
/// ISO 8601 value before the base converter handles it; values that already carry a timezone offset
/// are left untouched.
/// </summary>
internal sealed partial class WallClockPayloadValueConverter : ODataPayloadValueConverter
{
    private const int CalendarDateLength = 10;

    /// <summary>ISO 8601 date or date-time without a timezone designator.</summary>
    [GeneratedRegex(@"^\d{4}-\d{2}-\d{2}(T\d{2}:\d{2}(:\d{2}(\.\d{1,7})?)?)?$")]
    private static partial Regex ZoneLessDateTime();

    /// <inheritdoc />
    public override object? ConvertFromPayloadValue(object? value, IEdmTypeReference edmTypeReference)
    {
        // Values ending in Z or an offset fail the pattern's end anchor and skip this branch.
        if (value is string text
            && edmTypeReference.IsDateTimeOffset()
            && ZoneLessDateTime().IsMatch(text))
        {
            // A 10-character value is a bare yyyy-MM-dd date and gets midnight UTC appended.
            // Longer matches already have a time, so only Z is added; for example, a value ending
            // T10:07 becomes one ending T10:07Z.
            var utc = text.Length == CalendarDateLength ? text + "T00:00:00Z" : text + "Z";
            return base.ConvertFromPayloadValue(utc, edmTypeReference);
        }

        return base.ConvertFromPayloadValue(value, edmTypeReference);
    }
}
