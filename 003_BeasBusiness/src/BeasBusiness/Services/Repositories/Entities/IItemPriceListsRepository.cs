/*
 * Exposes item price lists only as a composable query, with no writes.
 */
using BeasBusiness.Models.Item.ItemPriceList;

using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IItemPriceListsRepository
    {
        IQueryable<ItemPriceListDto> Get();
    }
}
