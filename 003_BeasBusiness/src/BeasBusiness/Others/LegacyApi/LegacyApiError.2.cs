/*
 * Pulls the human-readable message out of an SAP-style JSON error body, or returns null when there
 * is none.
 */
using System.Text.Json;

namespace BeasBusiness.Others.LegacyApi;

internal static partial class LegacyApiError
{
    public static string ExtractSapMessage(string body)
    {
        // Empty or blank bodies return null without trying to parse.
        if (string.IsNullOrWhiteSpace(body))
        {
            return null;
        }

        try
        {
            using var document = JsonDocument.Parse(body);

            if (!document.RootElement.TryGetProperty("error", out var error))
            {
                return null;
            }

            if (!error.TryGetProperty("message", out var message))
            {
                return null;
            }

            if (message.ValueKind == JsonValueKind.String)
            {
                return message.GetString();
            }

            // Also accepts the nested form {"error":{"message":{"value":"text"}}}. Any other shape
            // returns null.
            if (message.ValueKind == JsonValueKind.Object && message.TryGetProperty("value", out var value) && value.ValueKind == JsonValueKind.String)
            {
                return value.GetString();
            }
        }
        catch (JsonException)
        {
        }

        return null;
    }
}
