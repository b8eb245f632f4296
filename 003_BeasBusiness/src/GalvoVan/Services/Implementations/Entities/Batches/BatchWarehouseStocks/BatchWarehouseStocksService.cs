/*
 * Lists per-warehouse batch quantities with the batch's item code, number, status and dates. Batch
 * numbers are joined by inner join, so rows without a matching batch drop out. Items are joined by
 * left join, which supplies the inventory unit when one exists.
 */
using LinqKit;
using BeasBusiness.Data;
using BeasBusiness.Services.Implementations.Entities;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Batches.BatchWarehouseStocks;
public class BatchWarehouseStocksService : IBatchWarehouseStocksRepository
{
    /// <summary>
    /// AbsEntry here is the warehouse row's own key, not the batch's. Null codes and numbers become
    /// "" and a null quantity becomes 0.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.Batch.BatchWarehouseStockDto> Get() => from s in beasContext.BatchNumberWarehouses.AsNoTracking().AsExpandable() join b in beasContext.BatchNumbers.AsNoTracking() on s.MdAbsEntry equals b.AbsEntry join i in beasContext.Items.AsNoTracking() on b.ItemCode equals i.ItemCode into items from item in items.DefaultIfEmpty() select new global::BeasBusiness.Models.Batch.BatchWarehouseStockDto { AbsEntry = s.AbsEntry, WhsCode = s.WhsCode ?? "", ItemCode = b.ItemCode ?? "", DistNumber = b.DistNumber ?? "", Quantity = s.Quantity ?? 0, InventoryUoM = item != null ? item.InventoryUoMCode : null, Status = b.Status, MnfSerial = b.MnfSerial, LotNumber = b.LotNumber, InDate = b.InDate, ExpDate = b.ExpDate };
    private readonly BeasDbContext beasContext;

    public BatchWarehouseStocksService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
