using GalvoVan.Models.QcOrder.QcOrderBatchWarehouse;

namespace GalvoVan.Services.Repositories.Entities;

public interface IQcOrderBatchWarehousesRepository
{
    /// <summary>
    /// Batch warehouses are always scoped to one QC order, given by its docEntry.
    /// </summary>
    IQueryable<QcOrderBatchWarehouseDto> Get(int docEntry);
}
