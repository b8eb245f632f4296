using BeasBusiness.Data;
using BeasBusiness.Services.Implementations.Entities;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Batches.BatchWarehouseStocks;
/// <summary>
/// Batch-per-warehouse stock service over the database context; only construction is shown.
/// </summary>
public class BatchWarehouseStocksService : IBatchWarehouseStocksRepository
{
    private readonly BeasDbContext beasContext;

    public BatchWarehouseStocksService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
