using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace BeasBusiness.Data
{
    /// <summary>Wires per-tenant shadow-property state into EF Core's compiled-model
    /// cache key. EF invalidates a cached compiled model whenever the token this
    /// factory emits changes — embedding the tenant's current CF signature here
    /// means the next BeasDbContext using this tenant triggers a rebuild
    /// automatically. Companion to <see cref="CustomFieldModelState"/>.</summary>
    public sealed class CustomFieldModelCacheKeyFactory : IModelCacheKeyFactory
    {
        /// <summary>
        /// Two contexts share a compiled model only when context type, tenant signature and
        /// designTime all match.
        /// </summary>
        public object Create(DbContext context, bool designTime)
        {
            // Non-BeasDbContext contexts, or a null tenant key, fall back to the empty key.
            var tenantKey = (context as BeasDbContext)?.GetTenantKeyForModelCache() ?? string.Empty;
            // When Shared is unset, or the tenant has no shadow columns, the signature is empty,
            // so all such tenants share one model.
            var signature = CustomFieldModelState.Shared?.GetTenantSignature(tenantKey) ?? string.Empty;
            // Mirror the default factory's shape (context type + designTime) and
            // append the per-tenant signature.
            return (context.GetType(), signature, designTime);
        }

        /// <summary>
        /// Overload for callers that do not pass designTime; equivalent to a runtime key.
        /// </summary>
        public object Create(DbContext context) => Create(context, designTime: false);
    }

    /// <summary>
    /// One custom-field shadow property: EF property name, database column name and CLR type; all
    /// three feed the signature.
    /// </summary>
    public sealed record ShadowColumnDef(string PropertyName, string ColumnName, System.Type ClrType);

    /// <summary>Per-tenant memory of which CLR types have custom-field shadow
    /// properties, with a stable per-tenant signature read by the cache-key
    /// factory.</summary>
    public sealed class CustomFieldModelState
    {
        /// <summary>
        /// Process-wide instance read by the cache-key factory, which EF creates itself and so
        /// cannot receive it by injection.
        /// </summary>
        public static CustomFieldModelState? Shared { get; set; }

        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, System.Collections.Generic.IReadOnlyDictionary<System.Type, System.Collections.Generic.IReadOnlyList<ShadowColumnDef>>> byTenant =
            new System.Collections.Concurrent.ConcurrentDictionary<string, System.Collections.Generic.IReadOnlyDictionary<System.Type, System.Collections.Generic.IReadOnlyList<ShadowColumnDef>>>();

        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> signatures =
            new System.Collections.Concurrent.ConcurrentDictionary<string, string>();

        public void SetTenantShadowColumns(string tenantId, System.Collections.Generic.IReadOnlyDictionary<System.Type, System.Collections.Generic.IReadOnlyList<ShadowColumnDef>> map)
        {
            // The map is stored before its signature, so a reader seeing the new signature finds
            // the new map. The two writes are not atomic together.
            byTenant[tenantId] = map;
            signatures[tenantId] = ComputeSignature(map);
        }

        public System.Collections.Generic.IReadOnlyDictionary<System.Type, System.Collections.Generic.IReadOnlyList<ShadowColumnDef>> GetTenantShadowColumns(string tenantId)
        {
            // An unknown tenant gets a new empty map, never null.
            return byTenant.TryGetValue(tenantId, out var m) ? m : new System.Collections.Generic.Dictionary<System.Type, System.Collections.Generic.IReadOnlyList<ShadowColumnDef>>();
        }

        public string GetTenantSignature(string tenantId)
        {
            return signatures.TryGetValue(tenantId, out var sig) ? sig : string.Empty;
        }

        /// <summary>
        /// Distinguishes an unregistered tenant from one registered with an empty map; both have an
        /// empty signature.
        /// </summary>
        public bool HasTenant(string tenantId) => byTenant.ContainsKey(tenantId);

        /// <summary>Stable string signature: sorted CLR type names each carrying
        /// their sorted (property, column, type) triples, so the same column set
        /// produces identical signatures regardless of iteration order.</summary>
        private static string ComputeSignature(System.Collections.Generic.IReadOnlyDictionary<System.Type, System.Collections.Generic.IReadOnlyList<ShadowColumnDef>> map)
        {
            // An empty map yields the same empty signature as an unknown tenant, so both resolve
            // to the same compiled model.
            if (map.Count == 0) return string.Empty;
            var sb = new System.Text.StringBuilder();
            // Ordinal sort on FullName makes the result independent of dictionary order. Example:
            // an ItemDB with one decimal column "CF1" yields
            // "BeasBusiness.Models.Item.ItemDB{CF1:CF1:System.Decimal;}" if that is its full name.
            foreach (var clrType in System.Linq.Enumerable.OrderBy(map.Keys, t => t.FullName, System.StringComparer.Ordinal))
            {
                sb.Append(clrType.FullName).Append('{');
                // Columns are sorted by property, then column, then type, so equal column sets
                // give equal text in any list order.
                foreach (var col in System.Linq.Enumerable.ThenBy(
                    System.Linq.Enumerable.ThenBy(
                        System.Linq.Enumerable.OrderBy(map[clrType], c => c.PropertyName, System.StringComparer.Ordinal),
                        c => c.ColumnName, System.StringComparer.Ordinal),
                    c => c.ClrType.FullName, System.StringComparer.Ordinal))
                {
                    sb.Append(col.PropertyName).Append(':').Append(col.ColumnName).Append(':').Append(col.ClrType.FullName).Append(';');
                }
                sb.Append('}');
            }
            return sb.ToString();
        }
    }
}
