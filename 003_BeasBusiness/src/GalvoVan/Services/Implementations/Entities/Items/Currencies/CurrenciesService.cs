using GalvoVan.Data;
using GalvoVan.Mappings.Entities.Item.Currency;
using GalvoVan.Models.Item.Currency;
using GalvoVan.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Services.Implementations.Entities.Items.Currencies;

/// <summary>
/// Looks up currencies by code. Reads are untracked, so a returned DTO is never tied to the
/// context.
/// </summary>
public class CurrenciesService : ICurrenciesRepository
{
    private readonly BriletroDbContext briletroContext;

    public CurrenciesService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }

    public async Task<CurrencyDto?> GetByKeyAsync(string code)
    {
        var c = await briletroContext.Currencies
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Code == code);
        if (c == null)
            return null;
        // The mapper expression is compiled again on every call, so this cost is paid on each
        // lookup.
        return CurrencyMapper.FromDbToDto.Compile().Invoke(c);
    }
}
