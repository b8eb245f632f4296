using System.Net.Http;
using System.Text.Json;
using BeasBusiness.Others.Exceptions;

namespace BeasBusiness.Others.LegacyApi
{
    /// <summary>
    /// Builds the exception a WebApp call should surface when beas.exe rejects the request.
    ///
    /// A 4xx answer other than 401 and 403 that carries a readable error text is beas.exe refusing
    /// the request in its own words, so it becomes a RenrizaOperationException with that text.
    /// Every other failure stays a LegacyApiException with the HttpRequestException (and the status)
    /// in the chain.
    /// </summary>
    internal static partial class LegacyApiError
    {
        /// <summary>
        /// Turns a non-success response from beas.exe into the exception every Legacy API caller throws.
        /// </summary>
        public static Exception Refused(HttpResponseMessage response, string body)
        {
            // The status is taken as a number so it can be compared by range below.
            var status = (int)response.StatusCode;

            // Only a 4xx other than 401/403 is read for the text of the problem. 401, 403, 5xx and
            // anything that arrives without readable text stay an HTTP error with the status.
            var sapMessage = status < 400 || status >= 500 || status == 401 || status == 403
                ? null
                : ExtractSapMessage(body);

            // The status is kept on both exception types so callers can still branch on it.
            return sapMessage != null
                ? new RenrizaOperationException($"RENRIZA Error: {sapMessage}", status)
                : new LegacyApiException(
                    $"Legacy API request failed ({status}).",
                    new HttpRequestException(body, null, response.StatusCode));
        }

        /// <summary>
        /// Pulls the readable text out of a beas.exe error body: the right hand side of
        /// "error.message", which is either a plain string or { "key": "…", "value": "…" } depending
        /// on the endpoint. Returns null when the body is not an error document or carries no readable
        /// text.
        /// </summary>
        public static string? ExtractSapMessage(string? body)
        {
            // Null, empty or whitespace bodies have no text and return null without being parsed.
            if (string.IsNullOrWhiteSpace(body))
            {
                return null;
            }

            try
            {
                using var document = JsonDocument.Parse(body);

                // A body that is valid JSON but lacks error.message, for example a plain success
                // document, is treated as having no readable text.
                if (!document.RootElement.TryGetProperty("error", out var error)
                    || !error.TryGetProperty("message", out var message))
                {
                    return null;
                }

                if (message.ValueKind == JsonValueKind.String)
                {
                    return message.GetString();
                }

                if (message.ValueKind == JsonValueKind.Object
                    && message.TryGetProperty("value", out var value)
                    && value.ValueKind == JsonValueKind.String)
                {
                    return value.GetString();
                }
            }
            catch (JsonException)
            {
            }

            // Malformed JSON and any other value shape, such as a number or an object without a
            // string "value", also end here as null.
            return null;
        }
    }
}
