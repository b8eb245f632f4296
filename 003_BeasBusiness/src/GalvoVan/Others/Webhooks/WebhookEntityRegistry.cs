using System.Collections.Concurrent;
using System.Reflection;
using BeasBusiness.Data;
using BeasBusiness.Models.Webhook;
using Microsoft.OData.Edm;

namespace BeasBusiness.Others.Webhooks;

/// <summary>
/// Builds the set of subscribable webhook event types — every business entity, derived from the OData
/// EDM model filtered by the <see cref="NoWebhookEventsAttribute"/>.
/// </summary>
/// <remarks>
/// Resolution on the write path is by runtime CLR type: a <c>"&lt;X&gt;DB"</c> class maps to the model entity
/// <c>"&lt;X&gt;"</c> (model entity types are matched without their <c>"Dto"</c> suffix). Types not in the
/// model resolve to nothing and produce no events.
/// </remarks>
public sealed class WebhookEntityRegistry : IWebhookEntityRegistry
{
    /// <summary>
    /// Fixed verb set for automatic events; each model entity contributes exactly these three to
    /// the catalog, so three entities yield nine catalog entries before domain events are added.
    /// </summary>
    private static readonly string[] Verbs = { WebhookEventTypes.Created, WebhookEventTypes.Updated, WebhookEventTypes.Deleted };

    private readonly Dictionary<string, WebhookEntityDescriptor> byCoreName; // OData core name -> descriptor
    private readonly Dictionary<string, WebhookEntityDescriptor> bySetName;  // OData navigation source (set) name -> descriptor
    private readonly IReadOnlyList<string> catalog;
    private readonly HashSet<string> catalogSet;
    /// <summary>
    /// Caches misses as null too, so a type absent from the model is reflected over only once;
    /// GetOrAdd may run Resolve more than once under contention, which is harmless because Resolve
    /// has no side effects.
    /// </summary>
    private readonly ConcurrentDictionary<Type, WebhookEntityDescriptor?> clrTypeCache = new();

    public WebhookEntityRegistry()
    {
        byCoreName = new Dictionary<string, WebhookEntityDescriptor>(StringComparer.OrdinalIgnoreCase);
        bySetName = new Dictionary<string, WebhookEntityDescriptor>(StringComparer.OrdinalIgnoreCase);

        // Opt-outs are collected before walking the model so an entity marked on its DB class is
        // left out of both lookups and the catalog.
        var optedOut = DiscoverOptedOutCoreNames();
        var model = ODataEdmModel.GetRenrizaEdmModel();
        foreach (var set in model.EntityContainer.EntitySets())
        {
            // The model names entities with a "Dto" suffix while DB classes use "DB"; both sides
            // are reduced to the same core name, e.g. "ItemDto" and "ItemDB" both become "Item".
            var core = StripSuffix(set.EntityType.Name, "Dto");
            if (optedOut.Contains(core)) continue;

            var descriptor = new WebhookEntityDescriptor(set.Name, set.EntityType.Key().ToList() is [var key] ? key.Name : null);
            // If two sets share an entity type, the later set overwrites the earlier one here, so
            // the CLR type lookup resolves to the last set seen.
            byCoreName[core] = descriptor;
            bySetName[set.Name] = descriptor;
        }

        // Catalog = every "<entity>.<verb>" for each model entity, plus every domain operation event.
        var events = new List<string>(bySetName.Count * Verbs.Length + WebhookDomainEvents.All.Count);
        foreach (var descriptor in bySetName.Values)
        {
            // Event names are lowercased set names, so "Items" produces "items.created"; the
            // interceptor lowercases the same name, keeping both sides in agreement.
            var type = descriptor.EntityName.ToLowerInvariant();
            foreach (var verb in Verbs)
                events.Add(type + "." + verb);
        }
        events.AddRange(WebhookDomainEvents.All);
        // Ordinal sort gives callers a stable catalog order; membership checks still ignore case
        // through the separate set.
        events.Sort(StringComparer.Ordinal);
        catalog = events;
        catalogSet = new HashSet<string>(events, StringComparer.OrdinalIgnoreCase);
    }

    public IReadOnlyList<string> GetCatalog() => catalog;

    /// <summary>Accepts <c>*</c>, a catalog event <c>entity.verb</c>, or a wildcard <c>entity.*</c> requiring the prefix.</summary>
    public bool IsKnownEventType(string entry)
    {
        if (string.IsNullOrWhiteSpace(entry)) return false;
        if (entry == WebhookEventTypes.All) return true;
        if (catalogSet.Contains(entry)) return true;
        if (entry.EndsWith(".*", StringComparison.Ordinal))
        {
            var prefix = entry[..^1]; // keep the trailing '.'
            // A wildcard is accepted only when at least one catalog event carries the prefix, so
            // "items.*" passes but a misspelled prefix is rejected.
            return catalog.Any(eventType => eventType.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
        }
        return false;
    }

    public bool TryGetByClrType(Type dbClrType, out WebhookEntityDescriptor? descriptor)
    {
        var resolved = clrTypeCache.GetOrAdd(dbClrType, Resolve);
        descriptor = resolved;
        return resolved != null;
    }

    public bool TryGetBySapResource(string resource, out WebhookEntityDescriptor? descriptor)
    {
        descriptor = null;
        if (string.IsNullOrWhiteSpace(resource)) return false;
        // Set-name matching ignores case because bySetName was built with OrdinalIgnoreCase.
        if (bySetName.TryGetValue(resource, out var d)) { descriptor = d; return true; }
        return false;
    }

    private WebhookEntityDescriptor? Resolve(Type dbClrType)
    {
        // Explicitly opted out.
        if (dbClrType.GetCustomAttribute<NoWebhookEventsAttribute>(false) != null) return null;

        // Resolve by stripping the "DB" suffix; classes absent from the model resolve to null and their writes are skipped.
        var name = StripSuffix(dbClrType.Name, "DB");
        return byCoreName.TryGetValue(name, out var descriptor) ? descriptor : null;
    }

    /// <summary>
    /// Core names of every class in this assembly carrying <see cref="NoWebhookEventsAttribute"/>, so they are
    /// skipped even if they are part of the model.
    /// </summary>
    private static HashSet<string> DiscoverOptedOutCoreNames()
    {
        var optedOut = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var type in typeof(WebhookEntityRegistry).Assembly.GetTypes())
        {
            if (type.GetCustomAttribute<NoWebhookEventsAttribute>(false) != null)
                optedOut.Add(StripSuffix(type.Name, "DB"));
        }
        return optedOut;
    }

    /// <summary>
    /// Ordinal and case-sensitive, so "Itemdb" keeps its suffix and will not match "Item".
    /// </summary>
    private static string StripSuffix(string name, string suffix) =>
        name.EndsWith(suffix, StringComparison.Ordinal) ? name[..^suffix.Length] : name;
}
