using System.Threading;

namespace ValdaVex.Middlewares;

/// <summary>
/// Detaches request cancellation before the request reaches any downstream
/// HANA work, so a caller that goes away does not cancel an in-flight
/// database call. The original token is kept in the request items, so
/// <see cref="ClientHasDisconnected"/> can still tell whether the caller left.
/// </summary>
public class HanaCancellationGuardMiddleware(RequestDelegate next)
{
    /// <summary>
    /// Item holding the request's original cancellation token, so code beneath
    /// this middleware can still tell a genuinely departed caller.
    /// </summary>
    private const string OriginalTokenKey = "Beas.OriginalRequestAborted";

    /// <summary>
    /// Must run before any middleware or endpoint that reads RequestAborted for database calls;
    /// code above it still sees the client's token.
    /// </summary>
    public async Task InvokeAsync(HttpContext context)
    {
        // The original token is stored before it is replaced, so a disconnect can still be
        // detected.
        context.Items[OriginalTokenKey] = context.RequestAborted;
        context.RequestAborted = CancellationToken.None;
        await next(context);
    }

    /// <summary>
    /// Reports whether the caller has actually gone away, as opposed to whether
    /// this request was cancelled — which, behind this middleware, it no longer
    /// is by its own client.
    /// </summary>
    public static bool ClientHasDisconnected(HttpContext context)
        => context.Items.TryGetValue(OriginalTokenKey, out var value)
        && value is CancellationToken token
            ? token.IsCancellationRequested
            : context.RequestAborted.IsCancellationRequested;
}
