using System.Text.Json;

namespace BeasBusiness.Others.LegacyApi;

/// <summary>
/// Helpers for parsing the raw responses the legacy ValdaVex returns from function endpoints.
/// </summary>
public static partial class LegacyFunctionResponse
{
    /// <summary>
    /// True when a function response signals failure.
    /// <para>
    /// Some legacy functions (e.g. <c>WorkorderPos/RefreshWOPos</c>) return an empty
    /// body when they succeed and a plain-text description on failure instead of
    /// throwing a RENRIZA error, so any non-empty, successfully read body is a failure.
    /// </para>
    /// </summary>
    public static bool IsFailure(string? responseBody, bool readSucceeded = true)
    {
        // A body that could not be read counts as a failure, whatever its content.
        if (!readSucceeded)
            return true;

        // Whitespace-only bodies count as success.
        return !string.IsNullOrWhiteSpace(responseBody);
    }

    /// <summary>
    /// Extracts the error/return message from a function response body.
    /// </summary>
    public static string? ExtractErrorMessage(string? responseBody)
    {
        if (string.IsNullOrWhiteSpace(responseBody))
            return null;

        var trimmed = responseBody.Trim();
        // Only bodies that start with "{" are treated as JSON. Arrays and other JSON values are
        // returned as plain text.
        if (trimmed.StartsWith('{'))
        {
            try
            {
                using var document = JsonDocument.Parse(trimmed);
                var root = document.RootElement;

                // The properties are tried in this order and the first non-blank string wins.
                if (TryGetString(root, "ErrorMessage", out var errorMessage))
                    return errorMessage;

                if (TryGetString(root, "Message", out var message))
                    return message;

                if (TryGetString(root, "ReturnMessage", out var returnMessage))
                    return returnMessage;

                if (TryGetString(root, "value", out var value))
                    return value;
            }
            catch (JsonException)
            {
                // Treat the body as plain text when it is not valid JSON.
            }
        }

        // The untrimmed original body is returned, including for JSON that has none of the known
        // properties.
        return responseBody;
    }

    private static bool TryGetString(JsonElement root, string propertyName, out string value)
    {
        value = string.Empty;

        // A property that exists but is not a string (for example a number or an object) is
        // treated as absent.
        if (!root.TryGetProperty(propertyName, out var element) ||
            element.ValueKind != JsonValueKind.String)
        {
            return false;
        }

        var text = element.GetString();
        if (string.IsNullOrWhiteSpace(text))
            return false;

        value = text;
        return true;
    }
}
