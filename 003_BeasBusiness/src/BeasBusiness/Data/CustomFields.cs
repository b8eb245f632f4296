using BeasBusiness.Models.CustomField;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace BeasBusiness.Data;

/// <summary>
/// ModelCacheKeyFactory for custom field support.
/// Includes the tenant's custom field shadow column signature in the cache key so that the
/// compiled model cache is invalidated when a tenant's custom fields change.
/// </summary>
public sealed class CustomFieldModelCacheKeyFactory : IModelCacheKeyFactory
{
    public object Create(DbContext context, bool designTime)
    {
        // Contexts that are not BeasDbContext share the empty tenant key, and so share one cached
        // model per context type.
        var tenantId = context is BeasDbContext beasContext
            ? beasContext.GetTenantKeyForModelCache()
            : string.Empty;
        // With no shared state set, or with a tenant that has no custom fields, the signature is
        // empty, so those contexts fall back to the plain model.
        var signature = CustomFieldModelState.Shared?.GetTenantSignature(tenantId) ?? string.Empty;
        // Value tuples compare by element, so two tenants whose custom field layouts are identical
        // reuse one compiled model.
        return (context.GetType(), signature, designTime);
    }

    public object Create(DbContext context) => Create(context, false);
}

/// <summary>
/// Runtime shadow column definition for a custom field.
/// Stores the property name, column name and clr type for the field.
/// </summary>
public sealed record ShadowColumnDef(string PropertyName, string ColumnName, Type ClrType);

/// <summary>
/// Shared state for per-tenant custom field shadow columns.
/// </summary>
public sealed class CustomFieldModelState
{
    /// <summary>
    /// Maps tenant ID to shadow column definitions.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, IReadOnlyDictionary<Type, IReadOnlyList<ShadowColumnDef>>> byTenant
        = new();

    /// <summary>
    /// Shared singleton that the cache-key factory reads.
    /// </summary>
    public static CustomFieldModelState? Shared { get; set; }

    /// <summary>
    /// Precomputed order-stable signatures per tenant for fast model cache key generation.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> signatures
        = new();

    /// <summary>
    /// Stores shadow column definitions for a tenant.
    /// </summary>
    public void SetTenantShadowColumns(string tenantId, IReadOnlyDictionary<Type, IReadOnlyList<ShadowColumnDef>> map)
    {
        // The map is stored before its signature is computed, so a reader may briefly pair the new
        // map with the old signature and build its model against the previous key.
        byTenant[tenantId] = map;
        signatures[tenantId] = ComputeSignature(map);
    }

    /// <summary>
    /// Gets shadow column definitions for a tenant.
    /// </summary>
    public IReadOnlyDictionary<Type, IReadOnlyList<ShadowColumnDef>> GetTenantShadowColumns(string tenantId)
        => byTenant.TryGetValue(tenantId, out var map) ? map
            : new Dictionary<Type, IReadOnlyList<ShadowColumnDef>>();

    /// <summary>
    /// Returns the precomputed signature for a tenant, or empty string if the tenant has no custom fields.
    /// </summary>
    public string GetTenantSignature(string tenantId) => signatures.TryGetValue(tenantId, out var s) ? s : string.Empty;


    /// <summary>
    /// Checks if a tenant has any shadow column definitions.
    /// </summary>
    public bool HasTenant(string tenantId) => byTenant.ContainsKey(tenantId);

    /// <summary>
    /// Types and columns are sorted ordinally so the same definitions always give the same string,
    /// whatever order the dictionaries enumerate in.
    /// </summary>
    private static string ComputeSignature(IReadOnlyDictionary<Type, IReadOnlyList<ShadowColumnDef>> map)
    {
        // An empty map returns the same empty signature as a tenant that was never set.
        if (map.Count == 0) return string.Empty;

        var sb = new System.Text.StringBuilder();
        foreach (var entityType in map.Keys.OrderBy(t => t.FullName, StringComparer.Ordinal))
        {
            sb.Append(entityType.FullName).Append('{');
            foreach (var col in map[entityType]
                         .OrderBy(c => c.PropertyName, StringComparer.Ordinal)
                         .ThenBy(c => c.ColumnName, StringComparer.Ordinal)
                         .ThenBy(c => c.ClrType.FullName, StringComparer.Ordinal))
            {
                // For example, a column with property "U_Color", column "U_COLOR" and type string
                // appends "U_Color:U_COLOR:System.String;".
                sb.Append(col.PropertyName).Append(':').Append(col.ColumnName).Append(':').Append(col.ClrType.FullName).Append(';');
            }

            sb.Append('}');
        }

        return sb.ToString();
    }
}
