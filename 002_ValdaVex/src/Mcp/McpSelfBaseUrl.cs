using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace ValdaVex.Mcp;

/// <summary>
/// Resolves the address the MCP tools use to call this server's own OData endpoint.
/// </summary>
public static class McpSelfBaseUrl
{
  private static readonly HashSet<string> WildcardHosts = new(StringComparer.OrdinalIgnoreCase)
  {
    "0.0.0.0", "+", "*", "[::]", "::",
  };

  /// <summary>
  /// Resolution order: configured value; else the first http(s) listen address, with
  /// wildcard binds mapped to loopback and the scheme preferred to http.
  /// </summary>
  /// <param name="options">MCP options.</param>
  /// <param name="server">The running server, for its listen addresses.</param>
  public static string Resolve(McpOptions options, IServer server)
  {
    if (!string.IsNullOrWhiteSpace(options.SelfBaseUrl))
    {
      // A trailing slash is stripped so callers can append paths starting with a slash.
      return options.SelfBaseUrl.TrimEnd('/');
    }

    var addresses = server.Features.Get<IServerAddressesFeature>()?.Addresses
      ?? [];
    return FromListenAddresses(addresses)
      ?? throw new InvalidOperationException(
        "Cannot determine this server's own address for the internal call. Set Mcp:SelfBaseUrl.");
  }

  /// <summary>
  /// Pure resolution, testable without Kestrel: prefer an <c>http</c> address, map
  /// wildcard binds to <c>localhost</c>, fall back to the first listed address.
  /// Returns null when nothing usable is supplied.
  /// </summary>
  /// <param name="addresses">Listen addresses, e.g. <c>http://0.0.0.0:5050</c>.</param>
  public static string? FromListenAddresses(IEnumerable<string> addresses)
  {
    var parsed = new List<Uri>();
    foreach (string raw in addresses)
    {
      // Any-address binds written as "+" or "*" are not valid URI hosts.
      string normalized = raw
        .Replace("://+:", "://0.0.0.0:", StringComparison.Ordinal)
        .Replace("://*:", "://0.0.0.0:", StringComparison.Ordinal);
      // Addresses with other schemes or unparseable text are skipped, not rejected.
      if (Uri.TryCreate(normalized, UriKind.Absolute, out var uri)
        && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
      {
        parsed.Add(uri);
      }
    }

    if (parsed.Count == 0)
    {
      return null;
    }

    // Plain http is chosen over https whenever both are listed, even if https comes first.
    Uri chosen = parsed.FirstOrDefault(uri => uri.Scheme == Uri.UriSchemeHttp) ?? parsed[0];
    // A wildcard bind is not an address one can connect to, so it is reached through localhost on
    // the same port.
    string host = WildcardHosts.Contains(chosen.Host) ? "localhost" : chosen.Host;

    return $"{chosen.Scheme}://{host}:{chosen.Port}";
  }
}
