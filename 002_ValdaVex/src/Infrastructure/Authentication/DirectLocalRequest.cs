using System.Net;

namespace ValdaVex.Infrastructure.Authentication;

/// <summary>
/// Détection d'une requête locale directe, sans relais de proxy.
/// </summary>
/// <remarks>
/// <para>
/// On ne peut pas s'appuyer sur <c>X-Forwarded-For</c> : une requête <em>directe</em>
/// n'en porte pas, et sa présence — avec un loopback — révèle au contraire une
/// requête relayée.
/// </para>
/// </remarks>
internal static class DirectLocalRequest
{
    /// <summary>
    /// Vrai uniquement pour une requête loopback, sans en-tête relayé.
    /// </summary>
    public static bool IsDirectLocal(HttpContext context)
    {
        var remote = context.Connection.RemoteIpAddress;
        // A null remote address, as with some in-process hosts, never counts as local.
        if (remote == null || !IPAddress.IsLoopback(remote))
        {
            return false;
        }

        // Any single relay header, even with a loopback peer, marks the request as forwarded.
        return ForwardingHeaders.All(header => !context.Request.Headers.ContainsKey(header));
    }

    /// <summary>En-têtes posés par un proxy relais.</summary>
    private static readonly string[] ForwardingHeaders =
    {
        "Forwarded",
        "X-Forwarded-For",
        "X-Forwarded-Host",
        "X-Forwarded-Proto",
        "X-Original-For",
        "X-Real-IP"
    };
}
