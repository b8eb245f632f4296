namespace BeasBusiness.Others.Webhooks;

/// <summary>
/// Process-lifetime view of the self-registered webhook entities — the catalog
/// source (<c>sysWebhookEvent.dsyEvent</c> vocabulary), the generic resolver's
/// inputs, and the <c>/labs</c> publication site's validity check.
///
/// <para>Assembled solely against <see cref="IWebhookEntityRegistrar"/> contributors
/// and, like the BeasBusiness reservation registry, enforces the implicit-key
/// invariant at construction: every event name must be a valid identifier
/// segment, and no resource may parse as a GUID or contain "/" (so a published
/// "{event}/{key}" token is never misread as a GUID key on UI ingress).</para>
/// </summary>
public interface IWebhookEntityRegistry
{
    /// <summary>The catalog vocabulary (<c>dsyEventType.entry</c> values) — every
    /// registered event name, deterministic order, deduplicated.</summary>
    IReadOnlyList<string> GetCatalog();

    /// <summary>True when <paramref name="entry"/> matches a registered event
    /// name (case-insensitive) — the <c>/labs</c> site's validity check.</summary>
    bool IsKnownEventType(string entry);

    /// <summary>Resolve a descriptor by CLR type (exact match) — the SAP outbox interceptor's path.</summary>
    bool TryGetByClrType(Type dbClrType, out WebhookEntityDescriptor descriptor);

    /// <summary>Resolve a descriptor by SAP resource name — inbound SAP actions own descriptors.</summary>
    bool TryGetBySapResource(string resource, out WebhookEntityDescriptor descriptor);
}
