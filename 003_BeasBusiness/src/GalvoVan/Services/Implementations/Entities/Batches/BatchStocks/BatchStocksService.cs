using GalvoVan.Data;
using GalvoVan.Mappings.Entities.Batches.BatchStocks;
using GalvoVan.Models.ItemBatches.BatchStock;
using GalvoVan.Others.Shared.Common.HanaUdos;
using GalvoVan.Others.Shared.Common.HanaUdos.ServiceProcedures;
using GalvoVan.Services.Implementations.Entities;
using GalvoVan.Services.Repositories.Entities;
using GalvoVan.Services.Repositories.Entities.HanaUdos.ServiceProcedures;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Services.Implementations.Entities.Batches.BatchStocks;
/// <summary>
/// Batch stock service; the two string constants are flag values that sit alongside the context.
/// </summary>
public class BatchStocksService : IBatchStocksRepository
{
    private const string BinManagedWarehouse = "1";
    private const string NoBinType = "0";
    private readonly BriletroDbContext briletroContext;
    public BatchStocksService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }
}
