using System.Net;
using System.Net.Sockets;

namespace BeasBusiness.Others.Webhooks;

/// <summary>
/// Keeps outbound webhook calls away from the server's own network: checks a subscription's host when
/// it is saved, and re-checks the address actually resolved when the connection is opened.
/// </summary>
public static class WebhookUrlValidator
{
    /// <summary>An error message for a host that may not be a webhook target, or null when it may.</summary>
    public static string? ValidateSubscriptionHost(Uri uri, bool allowPrivateNetwork)
    {
        if (allowPrivateNetwork) return null;
        var host = uri.IdnHost.Trim('[', ']');
        if (host.Equals("localhost", StringComparison.OrdinalIgnoreCase)
            || host.EndsWith(".localhost", StringComparison.OrdinalIgnoreCase))
            return "Url must not point to the local machine.";
        if (IPAddress.TryParse(host, out var address) && IsBlocked(address))
            return "Url must not point to a private or internal network address.";
        return null;
    }

    /// <summary>True for loopback, private, link-local, unique-local, unspecified and multicast addresses.</summary>
    public static bool IsBlocked(IPAddress address)
    {
        if (address.IsIPv4MappedToIPv6) address = address.MapToIPv4();
        if (IPAddress.IsLoopback(address)) return true;
        if (address.AddressFamily == AddressFamily.InterNetwork)
        {
            var b = address.GetAddressBytes();
            return b[0] == 0 || b[0] == 10 || b[0] == 127 || b[0] >= 224
                || (b[0] == 100 && b[1] >= 64 && b[1] <= 127)
                || (b[0] == 169 && b[1] == 254)
                || (b[0] == 172 && b[1] >= 16 && b[1] <= 31)
                || (b[0] == 192 && b[1] == 168);
        }
        if (address.AddressFamily == AddressFamily.InterNetworkV6)
        {
            var b = address.GetAddressBytes();
            return address.Equals(IPAddress.IPv6None) || address.IsIPv6LinkLocal || address.IsIPv6SiteLocal
                || address.IsIPv6Multicast || (b[0] & 0xFE) == 0xFC;
        }
        return true;
    }

    /// <summary>
    /// A connect step for <see cref="SocketsHttpHandler.ConnectCallback"/> that resolves the host, refuses
    /// blocked addresses with <see cref="WebhookSsrfException"/> and connects to the first allowed one.
    /// </summary>
    public static Func<SocketsHttpConnectionContext, CancellationToken, ValueTask<Stream>> CreateGuardedConnectCallback() =>
        async (context, cancellationToken) =>
        {
            var endPoint = context.DnsEndPoint;
            var addresses = IPAddress.TryParse(endPoint.Host.Trim('[', ']'), out var literal)
                ? new[] { literal }
                : await Dns.GetHostAddressesAsync(endPoint.Host, cancellationToken);
            var allowed = addresses.Where(a => !IsBlocked(a)).ToList();
            if (allowed.Count == 0)
                throw new WebhookSsrfException($"The target host '{endPoint.Host}' resolves to a private or internal network address.");

            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            try
            {
                await socket.ConnectAsync(allowed.ToArray(), endPoint.Port, cancellationToken);
                return new NetworkStream(socket, ownsSocket: true);
            }
            catch
            {
                socket.Dispose();
                throw;
            }
        };
}
