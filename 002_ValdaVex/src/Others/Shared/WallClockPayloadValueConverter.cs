using System.Text.RegularExpressions;
using Microsoft.OData;
using Microsoft.OData.Edm;

namespace ValdaVex.Others.Shared;

public sealed partial class WallClockPayloadValueConverter : ODataPayloadValueConverter
{
    /// <summary>
    /// Length of a bare "YYYY-MM-DD" literal, used to tell a date-only value from one carrying a
    /// time.
    /// </summary>
    private const int CalendarDateLength = 10;

    // Matches "YYYY-MM-DD", "YYYY-MM-DDTHH:mm", "YYYY-MM-DDTHH:mm:ss" and fractional seconds —
    // i.e. DateTimeOffset literals carrying no zone offset. Anything with an explicit Z or ±hh:mm
    // suffix intentionally does NOT match and is left to the default converter.
    [GeneratedRegex(@"^\d{4}-\d{2}-\d{2}(T\d{2}:\d{2}(:\d{2}(\.\d{1,7})?)?)?$")]
    private static partial Regex ZoneLessDateTime();

    /// <summary>
    /// Only string payloads for DateTimeOffset properties that lack a zone are rewritten; every
    /// other value passes through unchanged.
    /// </summary>
    public override object? ConvertFromPayloadValue(object? value, IEdmTypeReference? edmTypeReference)
    {
        if (value is string text
            && EdmTypeSemantics.IsDateTimeOffset(edmTypeReference)
            && ZoneLessDateTime().IsMatch(text))
        {
            // Inject an explicit Z so ODL sees an unambiguous UTC instant.
            string result = text.Length == CalendarDateLength ? text + "T00:00:00Z" : text + "Z";
            // A date-only value becomes midnight UTC, so "2024-03-05" is parsed as
            // "2024-03-05T00:00:00Z".
            return base.ConvertFromPayloadValue(result, edmTypeReference);
        }

        return base.ConvertFromPayloadValue(value, edmTypeReference);
    }
}
