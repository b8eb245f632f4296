/*
 * Serves price lists read-only: an untracked DTO query that callers can compose further, and a
 * lookup of a single list by its integer number.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Item.PriceList;
using BeasBusiness.Models.Item.PriceList;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Items.PriceLists
{
    public class PriceListsService(BeasDbContext beasContext) : IPriceListsRepository
    {
        public IQueryable<global::BeasBusiness.Models.Item.PriceList.PriceListDto> Get() => beasContext.PriceLists.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Item.PriceList.PriceListMapper.FromDbToDto);
        private readonly BeasDbContext beasContext = beasContext;

        public async Task<PriceListDto> GetByKeyAsync(int listNum)
        {
            var entity = await beasContext.PriceLists
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.ListNum == listNum);

            // Returns null for an unknown number instead of throwing, and applies the cached
            // compiled form of the same mapper that Get uses for projection.
            return entity is null
                ? null
                : ExpressionCompileCache.CompileCached(PriceListMapper.FromDbToDto).Invoke(entity);
        }
    }
}
