/*
 * Defines the data-access contract for custom field definitions: a composable query, lookups by
 * integer field id or by entity name, single-record create, update and delete, a validation check
 * and a batch save.
 */
using BeasBusiness.Models.CustomField;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace BeasBusiness.Services.Repositories.Entities
{

    public interface ICustomFieldsRepository
    {
        IQueryable<CustomFieldDto> Get();
        
        Task<CustomFieldDto> GetByKeyAsync(int fieldId);
        
        Task<IReadOnlyList<CustomFieldDto>> GetByEntityAsync(string entityName);
        Task<CustomFieldDto> CreateAsync(CustomFieldDto dto);
        
        Task<CustomFieldDto> UpdateAsync(int fieldId, CustomFieldDto dto);
        
        Task DeleteAsync(int fieldId);
        
        Task<CustomFieldValidationResult> CheckAsync(CustomFieldDto dto);
        /// <summary>
        /// Takes the entity name apart from the configs, so one batch covers a single entity; it
        /// returns the resulting definitions as a collection rather than one record.
        /// </summary>
        Task<IEnumerable<CustomFieldDto>> BatchSaveAsync(string entityName, IEnumerable<CustomFieldDto> configs);

    }
}
