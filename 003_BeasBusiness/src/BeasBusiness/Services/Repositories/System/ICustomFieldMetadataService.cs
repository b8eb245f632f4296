using BeasBusiness.Models.CustomField;

namespace BeasBusiness.Services.Repositories.System;

/// <summary>
/// Central metadata service: classifies every discovered entity and returns the physical
/// columns behind it. See <see cref="CustomFieldEntityKind"/>.
/// </summary>
public interface ICustomFieldMetadataService
{
    /// <summary>
    /// Lists every discovered entity with its classification.
    /// </summary>
    Task<IReadOnlyList<CustomFieldEntityInfo>> GetEntitiesAsync(CancellationToken cancellationToken = default);
    Task<CustomFieldSourceMetadata> GetSourcesAsync(string entityName, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returned as a set so callers can test column membership directly.
    /// </summary>
    Task<IReadOnlySet<string>> GetPhysicalColumnNamesAsync(string entityName, CancellationToken cancellationToken = default);
    /// <summary>
    /// Maps each physical column name to its custom field type.
    /// </summary>
    Task<IReadOnlyDictionary<string, CustomFieldColumnType>> GetColumnTypesAsync(string entityName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Columns of the entity that link to a user, keyed by column name.
    /// </summary>
    Task<IReadOnlyDictionary<string, string>> GetLinkedUserFieldsAsync(string entityName, CancellationToken cancellationToken = default);
}
