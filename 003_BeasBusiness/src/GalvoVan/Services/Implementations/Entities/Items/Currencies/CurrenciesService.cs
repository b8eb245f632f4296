/*
 * Looks up a single currency by its exact code through BeasDbContext without change tracking and
 * maps it to a CurrencyDto, returning null when no row matches.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Item.Currency;
using BeasBusiness.Models.Item.Currency;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Items.Currencies;

public class CurrenciesService : ICurrenciesRepository
{
    private readonly BeasDbContext beasContext;

    public CurrenciesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<CurrencyDto?> GetByKeyAsync(string code)
    {
        var c = await beasContext.Currencies
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Code == code);
        if (c == null)
            return null;
        // The mapper expression is compiled into a delegate on each call before the loaded row is
        // converted.
        return CurrencyMapper.FromDbToDto.Compile().Invoke(c);
    }
}
