using BeasBusiness.Models.CustomField;

namespace BeasBusiness.Services.Repositories.System;

/// <summary>
/// Resolves and persists custom-field values for a given entity.
/// </summary>
public interface ICustomFieldProjectionService
{
    Task<IReadOnlyList<ResolvedCustomColumn>> GetColumnsForEntityAsync(string entityName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Refreshes the shadow snapshot; it takes no entity, so it covers all entities.
    /// </summary>
    Task RefreshShadowSnapshotAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Validates the catalog for one entity; failures surface through the task.
    /// </summary>
    Task ValidateCatalogIntegrityAsync(string entityName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Bulk read of values: the outer key is the record key, the inner dictionary maps field to
    /// value. When fields is null, no field filter is applied.
    /// </summary>
    Task<IReadOnlyDictionary<string, Dictionary<string, object?>>> ResolveValuesAsync(
        string entityName,
        IReadOnlyList<string> keys,
        IReadOnlyList<string>? fields = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// A single record is addressed by a composite key that maps each key property to its string
    /// value.
    /// </summary>
    Task<Dictionary<string, object?>> GetRecordValuesAsync(
        string entityName,
        IReadOnlyDictionary<string, string> key,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns a list of strings describing the outcome of the save.
    /// </summary>
    Task<IReadOnlyList<string>> SaveRecordValuesAsync(
        string entityName,
        IReadOnlyDictionary<string, string> key,
        IReadOnlyDictionary<string, object?> values,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Null is a possible result, so callers must handle a definition that yields no value.
    /// </summary>
    Task<string?> TryExecuteDefinitionAsync(ResolvedCustomColumn column, string entityName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists the property names that GetRecordValuesAsync and SaveRecordValuesAsync expect in their
    /// key dictionaries.
    /// </summary>
    IReadOnlyList<string> GetKeyPropertyNames(string entityName);

    /// <summary>
    /// Runs synchronously and returns the diagnostics gathered for the entity.
    /// </summary>
    IReadOnlyList<CustomFieldDiagnostic> GetDiagnostics(string entityName);

    /// <summary>
    /// Returns the registered permission resource that guards writes on
    /// <paramref name="entityName"/>. Falls back to the entity name itself when no
    /// catalog source is registered for the entity. Used by
    /// <c>CustomFieldsController</c> to enforce
    /// <see cref="Permission.PermissionLevel.FullControl"/> before persisting custom-field values.
    /// </summary>
    string GetPermissionResourceForEntity(string entityName);
}
