using BeasBusiness.Models.QcOrder.QcOrderBatchWarehouse;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities
{
    /// <summary>
    /// Aggregate over the batch warehouse lines of a QC order.
    /// </summary>
    public interface IQcOrderBatchWarehousesRepository
    {
        /// <summary>
        /// Loads the warehouse lines of one QC order.
        /// </summary>
        IQueryable<QcOrderBatchWarehouseDto> Get(int docEntry);
    }
}
