/*
 * Declares custom-field metadata lookups keyed by an entity name string: the list of entities,
 * per-entity source metadata, the physical column names as a set, and column types as a
 * name-to-type map.
 */
using BeasBusiness.Models.CustomField;

namespace BeasBusiness.Services.Repositories.System;

public interface ICustomFieldMetadataService
{
    Task<IReadOnlyList<CustomFieldEntityInfo>> GetEntitiesAsync(CancellationToken cancellationToken = default);

    Task<CustomFieldSourceMetadata> GetSourcesAsync(string entityName, CancellationToken cancellationToken = default);

    Task<IReadOnlySet<string>> GetPhysicalColumnNamesAsync(string entityName, CancellationToken cancellationToken = default);

    Task<IReadOnlyDictionary<string, CustomFieldColumnType>> GetColumnTypesAsync(string entityName, CancellationToken cancellationToken = default);
}
