/*
 * Defines storage for item versions keyed by item code plus version string, with no acting-user
 * argument on writes, and a separate query over the version status values.
 */
using BeasBusiness.Models.Item.ItemVersion;

using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IItemVersionsRepository
    {
        IQueryable<ItemVersionDto> Get();

        Task<ItemVersionDto> GetByKeyAsync(string itemCode, string version);

        Task<ItemVersionDto> CreateAsync(ItemVersionDto dto);

        Task<ItemVersionDto> UpdateAsync(string itemCode, string version, ItemVersionDto dto);

        Task DeleteAsync(string itemCode, string version);

        IQueryable<ItemVersionStatusDto> GetStatuses();
    }
}
