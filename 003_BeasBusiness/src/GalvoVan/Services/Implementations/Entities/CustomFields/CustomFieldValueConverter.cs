/*
 * Turns raw values, often JsonElements, into CLR values for a target type. JSON is first unwrapped
 * to null, bool, decimal or text. The value is then returned as is when it already fits, or parsed
 * or converted with the invariant culture. TryToClrValue wraps this and maps the usual conversion
 * errors to false, while TextOf pulls out string content only.
 */
namespace BeasBusiness.Services.Implementations.Entities.CustomFields;

using System;
using global::System.Globalization;
using global::System.Text.Json;

internal static class CustomFieldValueConverter
{
    // Accepts anything Json can return(object.Clr, JsonElement, string, null) and gives back something assignable to the target tipo.
    public static object ToClrValue(object raw, Type target)
    {
        // Nullable targets convert to their underlying type, and a null result still fits the
        // nullable target.
        var t = Nullable.GetUnderlyingType(target) ?? target;
        var value = raw is JsonElement el ? FromJson(el) : raw;
        if (value is null)
        {
            return null;
        }

        if (value is string s)
        {
            // Empty text means no value for any non-string target, so "" to int? gives null rather
            // than a FormatException.
            if (s.Length == 0)
            {
                return t == typeof(string) ? string.Empty : null;
            }

            if (t == typeof(string))
            {
                return s;
            }
        }

        // A value that already has the target type is returned unchanged, e.g. true for bool? or a
        // decimal for decimal.
        if (t.IsInstanceOfType(value))
        {
            return value;
        }

        // Example: decimal 3 from JSON to int goes through Convert.ChangeType, and the text "open"
        // to an enum is parsed ignoring case.
        var text = Convert.ToString(value, CultureInfo.InvariantCulture);
        return t switch
        {
            _ when t == typeof(DateTime) => DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
            _ when t == typeof(Guid) => Guid.Parse(text),
            _ when t.IsEnum => Enum.Parse(t, text, ignoreCase: true),
            _ => Convert.ChangeType(value, t, CultureInfo.InvariantCulture),
        };
    }

    public static bool TryToClrValue(object raw, Type target, out object value)
    {
        try
        {
            value = ToClrValue(raw, target);
            return true;
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException or ArgumentException)
        {
            value = null;
            return false;
        }
    }

    /// <summary>
    /// Gives null for anything that is not text, including JSON numbers and booleans.
    /// </summary>
    public static string TextOf(object value) => value switch
    {
        string s => s,
        JsonElement { ValueKind: JsonValueKind.String } es => es.GetString(),
        _ => null,
    };

    private static object FromJson(JsonElement element) => element.ValueKind switch
    {
        JsonValueKind.Undefined or JsonValueKind.Null => null,
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        // GetDecimal() keeps the stored scale and is exact, GetInt64() throws as soon as a fraction appears.
        JsonValueKind.Number => element.GetDecimal(),
        _ => element.ToString(),
    };
}
