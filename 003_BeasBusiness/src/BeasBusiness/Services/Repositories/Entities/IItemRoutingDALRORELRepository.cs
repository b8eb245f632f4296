/*
 * Defines storage for four kinds of records under an item routing position: tools, utilities,
 * parallel resources and alternative resources. Each kind has its own composable query, lookup,
 * create and update, all addressed by item code, position id and a third integer named
 * toolPositionId for every kind. One DeleteAsync serves all four kinds with that same three-part
 * key, and every create, update and delete takes the acting user.
 */
using BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL;

using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IItemRoutingDALRORELRepository
    {
        IQueryable<ItemRoutingToolDto> GetTools();
        IQueryable<ItemRoutingUtilityDto> GetUtilities();
        IQueryable<ItemRoutingParallelDto> GetParallelResources();
        IQueryable<ItemRoutingAlternativeDto> GetAlternativeResources();

        Task<ItemRoutingToolDto> GetToolAsync(string itemCode, int positionId, int toolPositionId);
        Task<ItemRoutingUtilityDto> GetUtilityAsync(string itemCode, int positionId, int toolPositionId);
        Task<ItemRoutingParallelDto> GetParallelAsync(string itemCode, int positionId, int toolPositionId);
        Task<ItemRoutingAlternativeDto> GetAlternativeAsync(string itemCode, int positionId, int toolPositionId);

        Task<ItemRoutingToolDto> CreateToolAsync(ItemRoutingToolDto dto, string currentUser);
        Task<ItemRoutingUtilityDto> CreateUtilityAsync(ItemRoutingUtilityDto dto, string currentUser);
        Task<ItemRoutingParallelDto> CreateParallelAsync(ItemRoutingParallelDto dto, string currentUser);
        Task<ItemRoutingAlternativeDto> CreateAlternativeAsync(ItemRoutingAlternativeDto dto, string currentUser);

        Task<ItemRoutingToolDto> UpdateToolAsync(string itemCode, int positionId, int toolPositionId, ItemRoutingToolDto dto, string currentUser);
        Task<ItemRoutingUtilityDto> UpdateUtilityAsync(string itemCode, int positionId, int toolPositionId, ItemRoutingUtilityDto dto, string currentUser);
        Task<ItemRoutingParallelDto> UpdateParallelAsync(string itemCode, int positionId, int toolPositionId, ItemRoutingParallelDto dto, string currentUser);
        Task<ItemRoutingAlternativeDto> UpdateAlternativeAsync(string itemCode, int positionId, int toolPositionId, ItemRoutingAlternativeDto dto, string currentUser);

        /// <summary>
        /// Takes no argument naming which of the four kinds to remove, so only the itemCode,
        /// positionId and toolPositionId triple selects what is deleted.
        /// </summary>
        Task DeleteAsync(string itemCode, int positionId, int toolPositionId, string currentUser);
    }
}
