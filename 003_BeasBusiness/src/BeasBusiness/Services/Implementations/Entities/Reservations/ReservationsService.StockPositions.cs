/*
 * Lists the on-hand stock of one item in one warehouse as StockPosition values, read untracked.
 * Items without bin management yield warehouse-level rows with empty bin fields, while bin-managed
 * items yield one row per bin stock record.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BinLocation;
using BeasBusiness.Models.Item.ItemWarehouse;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Reservations
{
    public partial class ReservationsService : IReservationsRepository
    {
        private async Task<StockPosition[]> GetStockPositionsForItemAsync(
            string itemCode,
            string warehouseCode,
            bool binManaged,
            CancellationToken ct)
        {
            if (!binManaged)
            {
                // Each matching warehouse row becomes a position with an empty bin code and a zero
                // bin entry; a null OnHand counts as 0.
                return await beasContext.ItemWarehouses
                    .AsNoTracking()
                    .Where(s => s.ItemCode == itemCode && s.WhsCode == warehouseCode)
                    .Select(s => new StockPosition("", 0, 0, "", "", s.OnHand ?? 0m))
                    .ToArrayAsync(ct);
            }
            else
            {
                // The inner join drops bin stock rows whose BinAbs matches no bin location; a
                // missing bin code becomes an empty string and a null quantity becomes 0.
                return await beasContext.BinLocationItems
                    .AsNoTracking()
                    .Join(
                        beasContext.BinLocations.AsNoTracking(),
                        stock => stock.BinAbs,
                        bin => bin.AbsEntry,
                        (stock, bin) => new { stock, bin })
                    .Where(x => x.stock.ItemCode == itemCode
                             && x.stock.WhsCode == warehouseCode)
                    .Select(x => new StockPosition(
                        x.bin.BinCode ?? "",
                        x.bin.AbsEntry,
                        0,
                        "",
                        "",
                        x.stock.OnHandQty ?? 0m))
                    .ToArrayAsync(ct);
            }
        }
    }
}
