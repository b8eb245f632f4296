/*
 * Defines storage for item routing positions with the same shape as the item material contract: a
 * key of item code and integer position id, an optional insert-after position on create, the
 * acting user on every write, and a renumbering call.
 */
using BeasBusiness.Models.Item.ItemRouting;

using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IItemRoutingsRepository
    {
        IQueryable<ItemRoutingDto> Get();

        Task<ItemRoutingDto> GetByKeyAsync(string itemCode, int positionId);

        Task<ItemRoutingDto> CreateAsync(ItemRoutingDto dto, string currentUser, int? insertAfterPositionId = null);

        Task<ItemRoutingDto> UpdateAsync(string itemCode, int positionId, ItemRoutingDto dto, string currentUser);

        Task DeleteAsync(string itemCode, int positionId, string currentUser);

        // Renumbers PositionID contiguously after a hard delete
        Task RenumberAsync(string itemCode, string currentUser);
    }
}
