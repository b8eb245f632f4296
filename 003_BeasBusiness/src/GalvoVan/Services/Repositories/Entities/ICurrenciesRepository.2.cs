using BeasBusiness.Models.Item.Currency;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for currencies (<c>A_Waehrungen</c>).
/// </summary>
public interface ICurrenciesRepository
{
    /// <summary>
    /// Query only plus a lookup by code. There are no write members.
    /// </summary>
    IQueryable<CurrencyDto> Get();
    Task<CurrencyDto?> GetByKeyAsync(string code);
}
