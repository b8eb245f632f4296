using BeasBusiness.Models.CustomField;

namespace BeasBusiness.Services.Repositories.System;

/// <summary>
/// The single consistency contract: metadata, export and frontend column rendering
/// all consume the same <see cref="ResolvedCustomColumn"/> set.
/// </summary>
public interface ICustomFieldProjectionService
{
    /// <summary>
    /// Every consumer reads this resolved set, so changing its rules changes metadata, export and
    /// rendering together.
    /// </summary>
    Task<IReadOnlyList<ResolvedCustomColumn>> GetColumnsForEntityAsync(string entityName, CancellationToken cancellationToken = default);
    /// <summary>
    /// Rebuilds the cached shadow snapshot the projections read from.
    /// </summary>
    Task RefreshShadowSnapshotAsync(CancellationToken cancellationToken = default);

    /// <summary>Catalogue-level validation of an entity's spec. Throws on violation.</summary>
    Task ValidateCatalogIntegrityAsync(string entityName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Reads the enabled custom fields from their physical source for the given records.
    /// <paramref name="keys"/> must be in the same order and count as the base records;
    /// <paramref name="fields"/> optionally restricts the columns.
    /// </summary>
    Task<IReadOnlyDictionary<string, Dictionary<string, object?>>> ResolveValuesAsync(string entityName, IReadOnlyList<string> keys, IReadOnlyList<string>? fields = null, CancellationToken cancellationToken = default);

    /// <summary>Reads the entity's custom fields of one record, identified by its key.</summary>
    Task<Dictionary<string, object?>> GetRecordValuesAsync(string entityName, IReadOnlyDictionary<string, string?> key, CancellationToken cancellationToken = default);

    /// <summary>Saves the record's enabled, writable custom fields by key;
    /// returns the saved field names.</summary>
    Task<IReadOnlyList<string>> SaveRecordValuesAsync(string entityName, IReadOnlyDictionary<string, string?> key, IReadOnlyDictionary<string, object?> values, string? sapSessionId = null, CancellationToken cancellationToken = default);

    /// <summary>Executes the configured definition of a column and returns its value;
    /// null when the column has no definition or no value.</summary>
    Task<string?> TryExecuteDefinitionAsync(ResolvedCustomColumn column, string entityName, CancellationToken cancellationToken = default);

    /// <summary>Logical key property names of an entity.</summary>
    IReadOnlyList<string> GetKeyPropertyNames(string entityName);

    /// <summary>Diagnostics relevant to an entity.</summary>
    IReadOnlyList<CustomFieldDiagnostic> GetDiagnostics(string entityName);

    /// <summary>The permission resource an entity's custom-field widget checks.</summary>
    string GetPermissionResourceForEntity(string entityName);
}
