using Microsoft.AspNetCore.Http;

namespace ValdaVex.Infrastructure.Errors;

/// <summary>
/// The ApiError every rate-limit rejection answers with.
/// </summary>
/// <remarks>
/// One shape whichever limiter rejected, because a client that handles 429
/// parses one envelope.
/// </remarks>
internal static class RateLimitedError
{
    /// <param name="context">
    /// Whose locale the message is written in.
    /// </param>
    /// <param name="retryAfterSeconds">
    /// Rendered into the message itself and carried as a parameter.
    /// </param>
    public static ApiError Create(HttpContext context, int retryAfterSeconds)
    {
        // The same dictionary feeds both the message template and Params, so the number shown in
        // the text and the number sent as a parameter cannot drift apart.
        var messages = ApiErrorMessages.For(context);

        var message = new Dictionary<string, object?> { ["retryAfterSeconds"] = retryAfterSeconds };

        return new ApiError(
            StatusCodes.Status429TooManyRequests,
            ErrorCodes.RateLimited,
            messages.Text("SYSTEM.MESSAGES.ERRORS.RATE_LIMITED", message))
        {
            Params = message
        };
    }
}
