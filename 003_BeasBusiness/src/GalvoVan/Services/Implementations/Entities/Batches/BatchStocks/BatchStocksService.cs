/*
 * Builds one queryable list of batch stock positions from two sources, then adds batch and item
 * data. Stock in warehouses whose BEAS bin type is "1" comes from the BEAS bin location rows,
 * matched to a batch by item code and batch number. Stock in the other warehouses comes from the
 * per-warehouse batch quantities. The two sets are concatenated and joined to batch numbers and
 * items, so the whole list stays one database query.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Batch;
using BeasBusiness.Services.Implementations.Entities;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Batches.BatchStocks;
public class BatchStocksService : IBatchStocksRepository
{
    /// <summary>
    /// Bin type that sends a warehouse's stock through the per-bin path.
    /// </summary>
    private const string BinManagedWarehouse = "1";
    /// <summary>
    /// A null bin type is treated as this value, so a warehouse without a bin type counts as not
    /// bin-managed.
    /// </summary>
    private const string NoBinType = "0";
    private readonly BeasDbContext beasContext;
    public BatchStocksService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// One row per batch position: per BEAS bin (and RFID) in a BEAS bin-managed warehouse, else
    /// per warehouse. A batch stays listed at quantity 0, as its OBTN row does.
    /// </summary>
    public IQueryable<BatchStockDto> Get()
    {
        // Only warehouses with BinType exactly "1" take this path. The batch join is inner, so a
        // bin row whose item code and batch number match no batch drops out.
        var inBins =
            from s in beasContext.BeasBinLocationItems.AsNoTracking()
            join w in beasContext.BeasWarehouses.AsNoTracking() on s.WhsCode equals w.WhsCode
            where w.BinType == BinManagedWarehouse
            join b in beasContext.BatchNumbers.AsNoTracking() on new { s.ItemCode, Number = s.BatchNum } equals new { ItemCode = b.ItemCode!, Number = b.DistNumber! }
            select new BatchPosition { AbsEntry = b.AbsEntry, WhsCode = s.WhsCode, BinCode = s.BinCode, Rfid = s.Rfid, Quantity = s.OnHand };
        // Excludes any warehouse known to BEAS whose bin type, with null read as "0", is not "0",
        // so bin-managed stock is not counted twice. Warehouses absent from BeasWarehouses stay
        // in. Rows without a batch entry are skipped, a null warehouse code becomes "" and a null
        // quantity becomes 0.
        var inWarehouses =
            from q in beasContext.BatchNumberWarehouses.AsNoTracking()
            where q.MdAbsEntry != null
                  && !beasContext.BeasWarehouses.Any(w => w.WhsCode == q.WhsCode && (w.BinType ?? NoBinType) != NoBinType)
            select new BatchPosition { AbsEntry = q.MdAbsEntry!.Value, WhsCode = q.WhsCode ?? "", BinCode = "", Rfid = "", Quantity = q.Quantity ?? 0m };

        // Concat keeps every row, so each position stays separate. The batch join is inner, while
        // the item lookup is a left join that leaves the name, unit and drawing number null when
        // no item matches.
        return from p in inBins.Concat(inWarehouses)
               join b in beasContext.BatchNumbers.AsNoTracking() on p.AbsEntry equals b.AbsEntry
               from i in beasContext.Items.AsNoTracking().Where(i => i.ItemCode == b.ItemCode).DefaultIfEmpty()
               select new BatchStockDto
               {
                   AbsEntry = b.AbsEntry,
                   WhsCode = p.WhsCode,
                   BinCode = p.BinCode,
                   Rfid = p.Rfid,
                   ItemCode = b.ItemCode ?? "",
                   ItemName = i == null ? null : i.ItemName,
                   Version = b.Version,
                   DistNumber = b.DistNumber ?? "",
                   SysNumber = b.SysNumber ?? 0,
                   Quantity = p.Quantity,
                   InventoryUoM = i == null ? null : i.InventoryUoMCode,
                   Status = b.Status,
                   InDate = b.InDate,
                   MnfSerial = b.MnfSerial,
                   LotNumber = b.LotNumber,
                   ExpDate = b.ExpDate,
                   MnfDate = b.MnfDate,
                   Location = b.Location,
                   Notes = b.Notes,
                   DrawingNumber = i == null ? null : i.DrawingNumber
               };
    }

    /// <summary>A batch's quantity at one place (warehouse, bin, RFID).</summary>
    private sealed class BatchPosition
    {
        public int AbsEntry { get; set; }
        public string WhsCode { get; set; } = "";
        public string BinCode { get; set; } = "";
        public string Rfid { get; set; } = "";
        public decimal Quantity { get; set; }
    }
}
