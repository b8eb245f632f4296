/*
 * Manages individual lines of a warehouse rule, each addressed by the rule's code and type plus an
 * integer lineId. Beyond create, update and delete, it copies one line and reorders lines through
 * a single request DTO; create, update, copy and reorder take the acting user, delete does not.
 */
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Models.Warehouse.WarehouseRule;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IWarehouseRuleLinesRepository
    {
        IQueryable<WarehouseRuleLineDto> Get();
        /// <summary>
        /// Code and type are the same pair that keys IWarehouseRulesRepository; lineId picks a line
        /// under it.
        /// </summary>
        Task<WarehouseRuleLineDto?> GetByKeyAsync(string code, string type, int lineId);
        Task<WarehouseRuleLineDto> CreateAsync(WarehouseRuleLineDto dto, string currentUser);
        Task<WarehouseRuleLineDto> UpdateAsync(string code, string type, int lineId, WarehouseRuleLineDto dto, string currentUser);
        Task DeleteAsync(string code, string type, int lineId);
        Task<WarehouseRuleLineDto> CopyAsync(string code, string type, int lineId, string currentUser);
        Task ReorderAsync(WarehouseRuleLineReorderDto dto, string currentUser);
    }
}
