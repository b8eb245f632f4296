using System;
using System.Collections.Concurrent;

namespace BeasBusiness.Others.Auth;

// Bounded memory of recently consumed one-time tokens. The key includes the CompanyDB
// because the same UserCode can exist in several company databases at once.
public sealed class AutoLoginNonceCache : IAutoLoginNonceCache
{
    private static readonly TimeSpan PurgeInterval = TimeSpan.FromMinutes(1);

    private readonly ConcurrentDictionary<string, DateTimeOffset> consumedNonces = new();

    private DateTimeOffset nextPurgeAt = DateTimeOffset.MinValue;

    /// <summary>
    /// Returns true only for the first consumption of this company and nonce; a repeat before purge
    /// returns false. The expiry is kept only so the purge knows when the entry may go.
    /// </summary>
    public bool TryConsume(string companyDB, string nonce, DateTimeOffset expiresAt)
    {
        var now = DateTimeOffset.UtcNow;
        PurgeExpired(now);

        return consumedNonces.TryAdd(BuildKey(companyDB, nonce), expiresAt);
    }

    // Token lifetime is capped around 330 seconds, so a one-minute maintenance window
    // removes most expired entries without turning every request into a dictionary scan.
    private void PurgeExpired(DateTimeOffset now)
    {
        if (now < nextPurgeAt)
        {
            return;
        }

        // The next purge time is set before scanning, so a second caller arriving mid-scan returns
        // early instead of scanning again.
        nextPurgeAt = now.Add(PurgeInterval);

        foreach (var entry in consumedNonces)
        {
            if (entry.Value < now)
            {
                consumedNonces.TryRemove(entry.Key, out _);
            }
        }
    }

    private static string BuildKey(string companyDB, string nonce)
    {
        // CompanyDB is lower-cased so "Sales" and "SALES" share one key; the nonce stays
        // case-sensitive.
        return companyDB.ToLowerInvariant() + ":" + nonce;
    }
}
