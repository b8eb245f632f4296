/*
 * Reads a single price list by its number from beasContext without change tracking and maps it to
 * a PriceListDto.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Item.PriceList;
using BeasBusiness.Mappings.Entities.Item.PriceList;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Entities.Items.PriceLists
{
    public class PriceListsService : IPriceListsRepository
    {
        private readonly BeasDbContext beasContext;

        public PriceListsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<PriceListDto?> GetByKeyAsync(int listNum)
        {
            var result = await beasContext.PriceLists
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.ListNum == listNum);
            if (result == null)
                return null;
            // The mapping expression is compiled on every call and run in memory on the loaded
            // row. A missing list yields null instead.
            return PriceListMapper.FromDbToDto.Compile().Invoke(result);
        }
    }
}
