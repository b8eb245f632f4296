using System.Collections.Concurrent;
using BeasBusiness.Models.CustomField;

namespace BeasBusiness.Data;

/// <summary>
/// Process-wide record of custom-field store failures, keyed by tenant, entity and field.
/// The message of the innermost exception is reported rather than its type, since the
/// database provider wraps the underlying error in a generic exception.
/// </summary>
public sealed class CustomFieldDiagnostics
{
    private readonly record struct Failure(string Message, DateTime OccurredAtUtc);

    /// <summary>
    /// At most one failure per tenant, entity and field; a newer failure for the same key replaces
    /// the older one.
    /// </summary>
    private readonly ConcurrentDictionary<(string TenantId, string EntityName, string FieldName), Failure> failures =
        new();

    public void RecordFailure(string tenantId, string entityName, string fieldName, Exception exception) =>
        failures[(tenantId, entityName, fieldName)] = new Failure(Describe(exception), DateTime.UtcNow);

    /// <summary>
    /// Removing an absent key does nothing, so clearing after every successful store is harmless.
    /// </summary>
    public void Clear(string tenantId, string entityName, string fieldName) =>
        failures.TryRemove((tenantId, entityName, fieldName), out _);

    public void ClearEntity(string tenantId, string entityName)
    {
        // The keys are copied with ToList before removal so entries are not removed while the
        // query is still enumerating the dictionary.
        foreach (var key in failures.Keys
            .Where(k => k.TenantId == tenantId
                        && string.Equals(k.EntityName, entityName, StringComparison.OrdinalIgnoreCase))
            .ToList())
            failures.TryRemove(key, out _);
    }

    /// <summary>
    /// The entity name matches ignoring case but the tenant id matches exactly; results are newest
    /// first.
    /// </summary>
    public IReadOnlyList<CustomFieldDiagnostic> GetForEntity(string tenantId, string entityName) => failures
        .Where(kvp => kvp.Key.TenantId == tenantId
                      && string.Equals(kvp.Key.EntityName, entityName, StringComparison.OrdinalIgnoreCase))
        .Select(kvp => new CustomFieldDiagnostic
            { FieldName = kvp.Key.FieldName, Message = kvp.Value.Message, OccurredAtUtc = kvp.Value.OccurredAtUtc })
        .OrderByDescending(d => d.OccurredAtUtc)
        .ToList();

    /// <summary>
    /// Follows InnerException to the deepest exception; a lone exception reports its own message.
    /// </summary>
    internal static string Describe(Exception exception)
    {
        var root = exception;
        while (root.InnerException != null) root = root.InnerException;
        return root.Message;
    }
}
