using BeasBusiness.Models.CustomField;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for custom field configuration (<c>A_ConfigOpt</c>).
/// </summary>
public interface ICustomFieldsRepository
{
    IQueryable<CustomFieldDto> Get();
    /// <summary>
    /// Returns null when no field has that id.
    /// </summary>
    Task<CustomFieldDto?> GetByKeyAsync(int fieldId);
    Task<IReadOnlyList<CustomFieldDto>> GetByEntityAsync(string entityName);
    /// <summary>
    /// Unlike most repositories here, create and update take no acting user.
    /// </summary>
    Task<CustomFieldDto> CreateAsync(CustomFieldDto dto);
    Task<CustomFieldDto> UpdateAsync(int fieldId, CustomFieldDto dto);
    /// <summary>
    /// Delete works by field id alone. BatchSaveAsync matches rows by (entityName,
    /// fieldValidatorName) instead, so the two use different keys.
    /// </summary>
    Task DeleteAsync(int fieldId);

    /// <summary>
    /// Validation-only probe behind the UI endpoint (<c>POST customFields/check</c>):
    /// evaluate a config DTO's validator and record match BEFORE saving it.
    /// </summary>
    Task<CustomFieldValidationResult> CheckAsync(CustomFieldDto dto);

    /// <summary>
    /// Saves a batch of custom field configurations — per (entityName,
    /// fieldValidatorName) tuple, an existing <c>A_ConfigOpt</c> row is
    /// updated, otherwise a new row is created.
    /// A tuple in the batch whose row exists is updated, never created
    /// again.
    /// </summary>
    Task<IEnumerable<CustomFieldDto>> BatchSaveAsync(string entityName, IEnumerable<CustomFieldDto> configs);
}
