/*
 * Serves currencies as a no-tracking DTO query, plus a lookup of one currency by its code that
 * applies the same mapper in memory.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Item.Currency;
using BeasBusiness.Models.Item.Currency;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Entities.Items.Currencies
{
    public class CurrenciesService : ICurrenciesRepository
    {
        public IQueryable<global::BeasBusiness.Models.Item.Currency.CurrencyDto> Get() => beasContext.Currencies.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Item.Currency.CurrencyMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public CurrenciesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<CurrencyDto?> GetByKeyAsync(string code)
        {
            // The code match follows the database's comparison rules; without an ordering,
            // FirstOrDefaultAsync returns whichever matching row comes first.
            var c = await beasContext.Currencies
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Code == code);

            if (c == null) return null;
            // The mapper is an expression, so it is compiled through ExpressionCompileCache and
            // run on the loaded entity, giving the same shape that Get produces.
            return ExpressionCompileCache.CompileCached<Func<CurrencyDB, CurrencyDto>>(CurrencyMapper.FromDbToDto).Invoke(c);
        }
    }
}
