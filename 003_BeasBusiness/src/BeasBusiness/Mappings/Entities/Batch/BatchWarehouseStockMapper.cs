/*
 * Builds an expression that combines one batch, one warehouse stock row and an optional item into
 * a BatchWarehouseStockDto. The batch gives the item code and number, the stock row gives the
 * warehouse and quantities, and the item adds its unit and a BatchItemMapper summary.
 */
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.Batch;
using BeasBusiness.Models.Item;
using System.Linq.Expressions;
using static BeasBusiness.Mappings.Entities.BatchNumber.BatchNumberMapper;
using static BeasBusiness.Mappings.Entities.Item.ItemMapper;

namespace BeasBusiness.Mappings.Entities.Batch
{
    internal static class BatchWarehouseStockMapper
    {
        /// <summary>
        /// batch and stock are read unguarded and their keys are not compared here, so the caller
        /// must pass a matching pair. A null item leaves InventoryUom and Item null.
        /// </summary>
        public static readonly Expression<Func<BatchNumberDB, BatchNumberWarehouseDB, ItemDB, BatchWarehouseStockDto>> FromDbToDto =
            (batch, stock, item) => new BatchWarehouseStockDto
            {
                // Composite batch + warehouse identification.
                ItemCode = batch.ItemCode,
                BatchNumber = batch.BatchNumber,
                Warehouse = stock.Warehouse,

                // Item attributes denormalised onto the row.
                InventoryUom = item != null ? item.InventoryUom : null,
                Item = item != null ? BatchItemMapper.Compile().Invoke(item, null) : null,

                IsCommitted = stock.IsCommitted,
                IsOrdered = stock.IsOrdered,
                Quantity = stock.Quantity
            };
    }
}
