/*
 * Read-only queryable batch stock rows, with no lookup or write methods.
 */
using BeasBusiness.Models.Batch;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IBatchStocksRepository
{
  IQueryable<BatchStockDto> Get();
}
