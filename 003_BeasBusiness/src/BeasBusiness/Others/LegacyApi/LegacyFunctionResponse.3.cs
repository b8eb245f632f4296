using System.Text.Json;

namespace BeasBusiness.Others.LegacyApi;

// Reads a legacy RENRIZA response body in either known shape:
//   iteration A, a bare UTF-8 text body the DF_F_* functions emit verbatim, and
//   iteration B, the B01_App status payload { "value": ... }.
internal static partial class LegacyFunctionResponse
{
    // The function's own failure signal, carried on success=false responses from the correlation-ID
    // branch. Distinct from an HTTP status: the envelope and the HTTP status are healthy; the function
    // step inside the pipeline failed.
    public const string Failure = "-1";

    // Returns the function's scalar value, or null when no value is recognisable. A plain-text body
    // is returned as trimmed text; a JSON scalar is returned as its text; an object body is returned
    // through its "value" property.
    public static string ReadValue(string body)
    {
        // A null body is treated like an empty one, so callers need not check for null first.
        string trimmed = body?.Trim() ?? string.Empty;
        if (trimmed.Length == 0)
        {
            return null;
        }

        try
        {
            using JsonDocument document = JsonDocument.Parse(trimmed);
            // A bare JSON scalar such as -1 or "abc" is returned as its text; a JSON string comes
            // back without its quotes.
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                return document.RootElement.ToString();
            }

            foreach (JsonProperty property in document.RootElement.EnumerateObject())
            {
                // The property name is matched without regard to case, and the first match wins if
                // the object repeats it.
                if (string.Equals(property.Name, "value", StringComparison.OrdinalIgnoreCase))
                {
                    return property.Value.ToString();
                }
            }
        }
        catch (JsonException)
        {
            // A body that is not JSON is valid iteration A text and exactly what we were asked to return.
            return trimmed;
        }

        // An object with no "value" property yields null rather than the raw body.
        return null;
    }

    // True when the body carries the function's failure signal. An empty body is not a failure.
    public static bool IsFailure(string body) => ReadValue(body) == Failure;

    // The human-readable text inside the {"error":{"message":...}} envelope,
    // or null when there is none. A missing or malformed envelope returns null.
    public static string? ExtractErrorMessage(string body)
    {
        // A null, empty or whitespace body has no envelope, so it yields null without attempting a
        // parse.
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

            if (message.ValueKind == JsonValueKind.String)
            {
                return message.GetString();
            }

            // Some envelopes nest the message as an object with its own "value"; GetString throws
            // if that value is not a string.
            if (message.ValueKind == JsonValueKind.Object && message.TryGetProperty("value", out JsonElement value))
            {
                return value.GetString();
            }
        }
        catch (JsonException)
        {
            // Not JSON: no structured message to read.
        }

        return null;
    }
}
