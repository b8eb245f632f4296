/*
 * Defines storage for item material positions keyed by item code and integer position id; create
 * can insert after a given position, and every write, including delete and renumbering, takes the
 * acting user.
 */
using BeasBusiness.Models.Item.ItemMaterial;

using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IItemMaterialsRepository
    {
        IQueryable<ItemMaterialDto> Get();

        Task<ItemMaterialDto> GetByKeyAsync(string itemCode, int positionId);

        Task<ItemMaterialDto> CreateAsync(ItemMaterialDto dto, string currentUser, int? insertAfterPositionId = null);

        Task<ItemMaterialDto> UpdateAsync(string itemCode, int positionId, ItemMaterialDto dto, string currentUser);

        Task DeleteAsync(string itemCode, int positionId, string currentUser);

        // Renumbers PositionID contiguously after a hard delete
        Task RenumberAsync(string itemCode, string currentUser);
    }
}
