using GalvoVan.Data;
using GalvoVan.Mappings.Entities.Batches.BatchWarehouseStocks;
using GalvoVan.Models.ItemBatches.BatchWarehouseStock;
using GalvoVan.Others.Shared.Common.HanaUdos;
using GalvoVan.Others.Shared.Common.HanaUdos.ServiceProcedures;
using GalvoVan.Services.Implementations.Entities;
using GalvoVan.Services.Repositories.Entities;
using GalvoVan.Services.Repositories.Entities.HanaUdos.ServiceProcedures;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Services.Implementations.Entities.Batches.BatchWarehouseStocks;
/// <summary>
/// Batch-per-warehouse stock service over the database context; only construction is shown.
/// </summary>
public class BatchWarehouseStocksService : IBatchWarehouseStocksRepository
{
    private readonly BriletroDbContext briletroContext;

    public BatchWarehouseStocksService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }
}
