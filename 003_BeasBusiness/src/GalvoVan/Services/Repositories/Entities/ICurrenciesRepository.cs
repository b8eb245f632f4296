/*
 * Read-only currencies as a queryable, plus a lookup by code.
 */
using BeasBusiness.Models.Item.Currency;

namespace BeasBusiness.Services.Repositories.Entities;

public interface ICurrenciesRepository
{
  IQueryable<CurrencyDto> Get();
  Task<CurrencyDto?> GetByKeyAsync(string code);
}
