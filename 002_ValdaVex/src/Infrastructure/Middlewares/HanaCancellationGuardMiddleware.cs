using Microsoft.AspNetCore.Http;

namespace ValdaVex.Infrastructure.Middlewares;

/// <summary>
/// Exposes the real "is the client still connected" signal as <c>HttpContext.Items["Beas.OriginalRequestAborted"]</c>
/// and disconnects the live <c>RequestAborted</c> token, so work that reads the request token is
/// not cancelled underneath the request.
/// </summary>
internal class HanaCancellationGuardMiddleware
{
    private readonly RequestDelegate next;

    internal const string OriginalTokenKey = "Beas.OriginalRequestAborted";

    public HanaCancellationGuardMiddleware(RequestDelegate next)
    {
        this.next = next;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        // The original token has to be stored before it is replaced, since after this line
        // RequestAborted no longer reports a disconnect.
        context.Items[OriginalTokenKey] = context.RequestAborted;
        context.RequestAborted = CancellationToken.None;

        await next(context);
    }

    /// <summary>True when the request has been aborted, as the client (or the runtime on its behalf) saw it.</summary>
    public static bool ClientHasDisconnected(HttpContext context)
    {
        // Requests that did not pass the guard have no stored token and fall back to the live
        // RequestAborted.
        if (context.Items.TryGetValue(OriginalTokenKey, out var original) && original is CancellationToken token)
        {
            return token.IsCancellationRequested;
        }

        return context.RequestAborted.IsCancellationRequested;
    }

    /// <summary>
    /// Puts the original client token back on the request, so handlers see the genuine
    /// disconnect signal.
    /// </summary>
    internal static void ExposeClientToken(HttpContext context)
    {
        if (context.Items.TryGetValue(OriginalTokenKey, out var original) && original is CancellationToken token)
        {
            context.RequestAborted = token;
        }
    }

    /// <summary>
    /// Disconnects <c>RequestAborted</c> again for a request that went through the guard.
    /// </summary>
    internal static void GuardAgain(HttpContext context)
    {
        // Only requests that went through the guard are re-guarded, so calling this elsewhere
        // leaves RequestAborted alone.
        if (context.Items.ContainsKey(OriginalTokenKey))
        {
            context.RequestAborted = CancellationToken.None;
        }
    }
}
