/*
 * Read-only queryable batch stock per warehouse, with no write methods.
 */
using BeasBusiness.Models.Batch;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IBatchWarehouseStocksRepository
{
  IQueryable<BatchWarehouseStockDto> Get();
}
