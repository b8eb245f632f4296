/*
 * Exposes item prices only as a composable query, with no writes.
 */
using BeasBusiness.Models.ItemPrice;

using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IItemPricesRepository
    {
        IQueryable<ItemPriceDto> Get();
    }
}
