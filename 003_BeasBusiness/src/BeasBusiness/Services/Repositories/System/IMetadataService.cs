/*
 * Returns field-constraint dictionaries keyed by string, asked either by entity name or by DTO
 * Type, and lists the text properties of a DTO type whose metadata rejects null.
 */
using BeasBusiness.Models.System.Metadata;

namespace BeasBusiness.Services.Repositories.System;

public interface IMetadataService
{
    Task<IReadOnlyDictionary<string, FieldConstraintsDto>> GetConstraintsAsync(string entity, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes a runtime Type, so callers can ask by DTO class instead of by entity name.
    /// </summary>
    Task<IReadOnlyDictionary<string, FieldConstraintsDto>> GetConstraintsForDtoAsync(Type dtoType, CancellationToken cancellationToken = default);

    /// <summary>
    /// Names of text-typed DTO properties whose resolved metadata rejects null.
    /// </summary>
    Task<IReadOnlySet<string>> GetTextPropertiesRejectingNullAsync(Type dtoType, CancellationToken cancellationToken = default);
}
