/*
 * Defines storage for items keyed by item code; every write takes a sapSessionId rather than a
 * user name, and CreateQuickAsync creates an item from just a code and a name.
 */
using BeasBusiness.Models.Item;

using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Entities
{

    public interface IItemsRepository
    {
        IQueryable<ItemDto> Get();

        Task<ItemDto> GetByKeyAsync(string itemCode);

        Task<ItemDto> CreateAsync(ItemDto dto, string sapSessionId);

        Task<ItemDto> CreateQuickAsync(string itemCode, string itemName, string sapSessionId);

        Task<ItemDto> UpdateAsync(string itemCode, ItemDto dto, string sapSessionId);

        Task DeleteAsync(string itemCode, string sapSessionId);

    }
}
