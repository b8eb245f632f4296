namespace BeasBusiness.Others.Webhooks;

/// <summary>
/// Well-known webhook event types. Naming convention "entity.verb" per entity.
/// </summary>
public static class WebhookEventTypes
{
    public const string Created = "created";
    public const string Updated = "updated";
    public const string Deleted = "deleted";
    public const string All = "*";
    public const string Ping = "ping";

    /// <summary>Parses a subscriber's CSV of event types; "*" matches everything.</summary>
    public static IReadOnlyList<string> Parse(string subscribedCsv) =>
        subscribedCsv.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

    /// <summary>Matches an exact event type or a wildcard entry ("entity.*").</summary>
    public static bool Matches(string subscribedCsv, string eventType)
    {
        foreach (var entry in Parse(subscribedCsv))
        {
            // The "*" comparison is exact; any other entry is compared without regard to case.
            if (entry == All) return true;
            if (string.Equals(entry, eventType, StringComparison.OrdinalIgnoreCase)) return true;
            // A bare "items." without the star matches nothing here, because it is neither exact
            // nor a wildcard.
            if (entry.EndsWith(".*", StringComparison.Ordinal))
            {
                var prefix = entry[..^1]; // keep the trailing '.' so "item" does not match "itemX.created"
                if (eventType.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return true;
            }
        }
        return false;
    }
}
