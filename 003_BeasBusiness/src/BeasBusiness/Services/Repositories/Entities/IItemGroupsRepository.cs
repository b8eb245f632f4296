/*
 * Exposes item groups only as a composable query, with no writes.
 */
using BeasBusiness.Models.Item.ItemGroup;

using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IItemGroupsRepository
    {
        IQueryable<ItemGroupDto> Get();
    }
}
