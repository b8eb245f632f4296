/*
 * Handles warehouse-rule headers keyed by code and type, the pair IWarehouseRuleLinesRepository
 * extends with a line id. DuplicateAsync takes an existing header's key plus a
 * WarehouseRuleDuplicateDto and returns a header DTO.
 */
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Models.Warehouse.WarehouseRule;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Warehouse-rule header CRUD.
    /// </summary>
    public interface IWarehouseRulesRepository
    {
        IQueryable<WarehouseRuleDto> Get();

        Task<WarehouseRuleDto?> GetByKeyAsync(string code, string type);

        Task<WarehouseRuleDto> CreateAsync(WarehouseRuleDto dto, string currentUser);

        Task<WarehouseRuleDto> UpdateAsync(string code, string type, WarehouseRuleDto dto, string currentUser);

        /// <summary>
        /// Delete takes only the key and no acting user, unlike create, update and duplicate.
        /// </summary>
        Task DeleteAsync(string code, string type);

        Task<WarehouseRuleDto> DuplicateAsync(string code, string type, WarehouseRuleDuplicateDto dto, string currentUser);
    }
}
