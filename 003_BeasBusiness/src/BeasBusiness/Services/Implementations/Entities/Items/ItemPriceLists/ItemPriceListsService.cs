/*
 * Exposes item price lists as an untracked query projected to DTOs through the mapper expression.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Items.ItemPriceLists
{
    public class ItemPriceListsService(BeasDbContext beasContext) : IItemPriceListsRepository
    {
        /// <summary>
        /// Returns the query unexecuted, so callers can add filters or paging before it runs
        /// against the database.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.Item.ItemPriceList.ItemPriceListDto> Get() => beasContext.ItemPriceLists.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Item.ItemPriceList.ItemPriceListMapper.FromDbToDto);
        private readonly BeasDbContext beasContext = beasContext;
    }
}
