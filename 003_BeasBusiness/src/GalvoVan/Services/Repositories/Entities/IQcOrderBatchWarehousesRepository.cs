/*
 * Lists the batch warehouse rows of one QC order through a query scoped by docEntry.
 */
using BeasBusiness.Models.QcOrder.QcOrderBatchWarehouse;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IQcOrderBatchWarehousesRepository
{
    IQueryable<QcOrderBatchWarehouseDto> Get(int docEntry);
}
