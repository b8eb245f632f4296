using BeasBusiness.Data;
using BeasBusiness.Services.Implementations.Entities;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Batches.BatchStocks;
/// <summary>
/// Batch stock service; the two string constants are flag values that sit alongside the context.
/// </summary>
public class BatchStocksService : IBatchStocksRepository
{
    private const string BinManagedWarehouse = "1";
    private const string NoBinType = "0";
    private readonly BeasDbContext beasContext;
    public BatchStocksService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
