using System.Text.Json;

namespace BeasBusiness.Others.LegacyApi;

/// <summary>
/// Decodes the body a Business Logic custom function returns.
///
/// The function either returns the data as-is, or it returns a JSON object wrapping it in a key
/// named <c>"value"</c>. The wrapper key is matched ignoring case. A value of <c>-1</c> marks a
/// failure.
/// </summary>
internal static class LegacyFunctionResponse
{
    /// <summary>The literal a function returns to signal that it could not complete.</summary>
    public const string Failure = "-1";

    /// <summary>
    /// The function's return value: the body as-is, or the body of the <c>"value"</c> wrapper one level
    /// down. A body that is not a JSON object — plain text, say — is taken as the value itself, so a
    /// caller using this only to spot the failure literal still sees bodies of either shape.
    /// </summary>
    public static string? ReadValue(string? body)
    {
        // Null, empty and whitespace-only bodies all trim to nothing, so they read as having no
        // value rather than as a failure.
        String trimmedBody = body?.Trim() ?? string.Empty;
        if (trimmedBody.Length == 0)
        {
            return null;
        }

        // Trimming first lets a body padded with whitespace or line breaks still parse as JSON.
        try
        {
            using JsonDocument document = JsonDocument.Parse(trimmedBody);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                // An array or scalar root is its own value, so the JSON literal -1 comes back as
                // "-1" and is seen as a failure.
                return document.RootElement.ToString();
            }

            // Only the first property named "value" in any casing counts, and nested objects are
            // never searched.
            foreach (JsonProperty property in document.RootElement.EnumerateObject())
            {
                if (string.Equals(property.Name, "value", StringComparison.OrdinalIgnoreCase))
                {
                    // The value's raw text is returned, so a string "-1" and a number -1 both
                    // equal the failure literal.
                    return property.Value.ToString();
                }
            }
        }
        catch (JsonException)
        {
            // Not JSON at all — taken literally, so a caller checking the failure literal still sees it.
            return trimmedBody;
        }

        // An object without a "value" key yields null, the same as an empty body, so it never
        // counts as a failure.
        return null;
    }

    /// <summary>
    /// Whether the body signals a failure: its value, as <see cref="ReadValue"/> reads it, is the
    /// literal <c>-1</c>.
    /// </summary>
    public static bool IsFailure(string? body) => ReadValue(body) == Failure;

    /// <summary>
    /// The message inside an error envelope —
    /// <c>{"error":{"message":"…"}}</c> or <c>{"error":{"message":{"value":"…"}}}</c> — or
    /// <c>null</c> when the body is not one.
    /// </summary>
    public static string? ExtractErrorMessage(string? body)
    {
        // The body is not trimmed, unlike in ReadValue, because JSON parsing already skips leading
        // and trailing whitespace.
        if (string.IsNullOrWhiteSpace(body))
        {
            return null;
        }

        try
        {
            using JsonDocument document = JsonDocument.Parse(body);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            if (!document.RootElement.TryGetProperty("error", out JsonElement error))
            {
                return null;
            }

            if (!error.TryGetProperty("message", out JsonElement message))
            {
                return null;
            }

            // A message that is a number, array or null is not turned into text, so the method
            // gives null for it.
            if (message.ValueKind == JsonValueKind.String)
            {
                return message.GetString();
            }

            // OData v4 carries the text one level deeper: {"message":{"value":"<text>"}}.
            if (message.ValueKind == JsonValueKind.Object
                && message.TryGetProperty("value", out JsonElement text))
            {
                // GetString throws InvalidOperationException if "value" is not a string, and that
                // exception is not caught here.
                return text.GetString();
            }
        }
        catch (JsonException)
        {
            // A body that is not JSON carries no message.
        }

        return null;
    }
}
