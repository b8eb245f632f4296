/*
 * Reads the API-key settings that the handler, the throttle and startup logging all share, so they
 * agree on when key access is on and which user it acts as. Every value is trimmed, and a blank
 * value counts as unset.
 */
using BeasBusiness.Others.Utils;
using Microsoft.Extensions.Logging;

namespace ValdaVex.Mcp.Auth;

/// <summary>
/// Turns <see cref="McpOptions.ApiKey"/>, which may be stored in <c>ENCRYPTED:</c> form, into the
/// plaintext the authentication scheme compares against.
/// </summary>
internal static class McpApiKeySettings
{
    /// <summary>
    /// The configured key in plaintext, or <c>null</c> when key access is off.
    /// </summary>
    /// <remarks>
    /// An encrypted key can only be decrypted on Windows; elsewhere it counts as off.
    /// </remarks>
    public static string? ConfiguredKey(McpOptions options)
    {
        // Trimming comes before the emptiness check, so a key made only of whitespace turns access
        // off.
        var stored = options.ApiKey?.Trim();
        if (string.IsNullOrEmpty(stored))
            return null;

        // The prefix test is ordinal and case-sensitive, so a lowercase prefix is taken as a
        // plaintext key. Decrypt receives the whole string, prefix included.
        stored = stored.StartsWith("ENCRYPTED:", StringComparison.Ordinal)
            ? (OperatingSystem.IsWindows() ? EncryptionHelper.Decrypt(stored) : null)
            : stored;

        // A decryption that yields an empty string also turns access off.
        return string.IsNullOrEmpty(stored) ? null : stored;
    }

    /// <summary>
    /// The single user the key may act as, or <c>null</c> when the caller chooses per request.
    /// </summary>
    /// <remarks>
    /// A blank value means the same as a missing one.
    /// </remarks>
    public static string? FixedUser(McpOptions options)
    {
        if (!string.IsNullOrWhiteSpace(options.ApiKeyUser))
            return options.ApiKeyUser.Trim();

        return null;
    }

    /// <summary>
    /// Logs whether API-key access is on and which user it acts as.
    /// </summary>
    public static void LogConfiguration(McpOptions options, ILogger logger)
    {
        // This uses the same test as the handler, so the log always matches what authentication
        // will do.
        if (ConfiguredKey(options) is null)
        {
            logger.LogInformation("MCP API-key access is off (Mcp:ApiKey is not set). OAuth and session tokens still work.");
            return;
        }

        if (FixedUser(options) is null)
        {
            logger.LogWarning("Mcp:ApiKey is set without Mcp:ApiKeyUser: anyone holding the key can read through /mcp as any user they name in X-Beas-UserCode. Set Mcp:ApiKeyUser to a dedicated read-only account.");
            return;
        }

        logger.LogInformation("MCP API-key access acts as user {User}.", FixedUser(options));
    }
}
