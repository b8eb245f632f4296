using BeasBusiness.Data;
using BeasBusiness.Models.Batch;
using BeasBusiness.Models.Serial;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Serials.SerialStocks;

/// <summary>
/// Serial numbers with their stock per warehouse (OSRQ joined to OSRN, warehouse and item).
/// </summary>
public class SerialStocksService : ISerialStocksRepository
{
    /// <summary>
    /// Marks stock-type reservations, the ones counted as Reserved.
    /// </summary>
    private const string SerialReservation = "S";

    private readonly BeasDbContext beasContext;

    public SerialStocksService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// One row per serial and warehouse with positive stock. Reserved sums the stock-type
    /// reservations of the item in that warehouse whose batch field carries the serial's SysNumber.
    /// </summary>
    public IQueryable<SerialStockDto> Get() =>
        from q in beasContext.SerialNumberWarehouses.AsNoTracking()
        where q.Quantity > 0
        join s in beasContext.SerialNumbers.AsNoTracking() on q.MdAbsEntry equals s.AbsEntry
        join w in beasContext.Warehouses.AsNoTracking() on q.WhsCode equals w.WhsCode into whs
        from w in whs.DefaultIfEmpty()
        join i in beasContext.Items.AsNoTracking() on q.ItemCode equals i.ItemCode into items
        from i in items.DefaultIfEmpty()
        select new SerialStockDto
        {
            AbsEntry = s.AbsEntry,
            WhsCode = q.WhsCode ?? "",
            WhsName = w != null ? w.WhsName : null,
            ItemCode = q.ItemCode ?? "",
            ItemName = i != null ? i.ItemName : null,
            Version = s.Version,
            DistNumber = s.DistNumber ?? "",
            SysNumber = q.SysNumber,
            MnfSerial = s.MnfSerial,
            LotNumber = s.LotNumber,
            Quantity = q.Quantity ?? 0m,
            InventoryUoM = i != null ? i.InventoryUoMCode : null,
            Reserved = beasContext.Reservations
                .Where(r => r.ReservationType == SerialReservation && r.ItemCode == q.ItemCode
                         && r.WarehouseCode == q.WhsCode && r.BatchNum == q.SysNumber.ToString())
                .Sum(r => r.Quantity) ?? 0m,
            Status = s.Status,
            InDate = s.InDate,
            ExpDate = s.ExpDate,
            MnfDate = s.MnfDate,
            GrntStart = s.GrntStart,
            GrntExp = s.GrntExp,
            Location = s.Location,
            Notes = s.Notes,
            DrawingNumber = i != null ? i.DrawingNumber : null
        };
}
