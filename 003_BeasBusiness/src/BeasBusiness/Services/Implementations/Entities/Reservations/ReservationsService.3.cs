/*
 * Builds the stock positions of one item in one warehouse from bin-location rows with positive
 * quantity, and attaches batch or serial identity from the batch and serial directories. Rows are
 * first merged by trimmed bin and batch text. The code then takes one of three paths:
 * batch-managed items look up a system number by batch name, serial-managed items parse the bin
 * text as a system number and look up its distinct number, and all other items get empty identity
 * fields. All reads are no-tracking queries.
 */
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Models.BinLocation;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.SerialNumber;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.Reservations
{
    public partial class ReservationsService : IReservationsRepository
    {
        /// <summary>
        /// The batch flag is checked before the serial flag, so an item with both flags set takes
        /// the batch path.
        /// </summary>
        private async Task<StockPosition[]> getItemStockPositions(
            string itemCode,
            string warehouseCode,
            bool batchManaged,
            bool serialManaged,
            CancellationToken ct)
        {
            // Only positions with OnHand above zero are loaded, so emptied bins never produce a
            // position.
            var rows = await beasContext.BeasBinLocationItems
                .AsNoTracking()
                .Where(s => s.ItemCode == itemCode && s.WhsCode == warehouseCode && s.OnHand > 0)
                .Select(s => new { s.BinCode, s.BatchNum, s.OnHand })
                .ToListAsync(ct);

            // Агрегация по (BinCode, BatchNum) — двойная запись одной позиции давала бы
            // двойной счёт; SUM по полю корректно объединяет дубликаты.
            var aggregated = rows
                .GroupBy(r => (BinCode: r.BinCode.Trim(), BatchNum: r.BatchNum.Trim()))
                .Select(g => (
                    BinCode: g.Key.BinCode,
                    BatchNum: g.Key.BatchNum,
                    OnHand: g.Sum(r => r.OnHand)
                ))
                .ToList();

            // With no stock there is nothing to look up, so the directory queries are skipped.
            if (aggregated.Count == 0)
                return Array.Empty<StockPosition>();

            if (batchManaged)
            {
                // The batch names are already trimmed by the grouping, so a batch stored as "X"
                // and one stored as "X " count as the same name.
                var names = aggregated.Select(p => p.BatchNum).Distinct().ToList();

                // BatchNum on BIN — varchar без привязки к справочнику; сопоставляем с SAP BatchNumbers по DistNumber (trim).
                var batchDirectory = await beasContext.BatchNumbers
                    .AsNoTracking()
                    .Where(b => b.ItemCode == itemCode && names.Contains(b.DistNumber))
                    .Select(b => new { b.DistNumber, b.SysNumber })
                    .ToListAsync(ct);

                // Several directory rows can share a trimmed name, and the smallest SysNumber is
                // kept; a null SysNumber counts as 0. If rows with SysNumbers 7 and 3 share a
                // name, the name maps to 3.
                var sysNumberOf = batchDirectory
                    .GroupBy(b => (b.DistNumber ?? "").Trim())
                    .ToDictionary(g => g.Key, g => g.Min(b => b.SysNumber ?? 0));

                // A batch with no directory match is still returned, with an empty system-number
                // string.
                return aggregated
                    .Select(p => new StockPosition(
                        p.BinCode,
                        p.BatchNum,
                        p.OnHand,
                        p.BatchNum,
                        sysNumberOf.TryGetValue(p.BatchNum, out var sys) ? sys.ToString(global::System.Globalization.CultureInfo.InvariantCulture) : "",
                        p.OnHand))
                    .ToArray();
            }

            // Serial positions whose bin text does not parse as an int are dropped, so a value
            // such as "S-12" gives no position.
            if (serialManaged)
            {
                // SerialNo в BIN — varchar, парсим в int (SysNumber).
                var parsed = aggregated
                    .Select(p => (
                        p.BinCode,
                        p.BatchNum,
                        p.OnHand,
                        SysNumber: int.TryParse(p.BatchNum, out var s) ? s : (int?)null))
                    .Where(p => p.SysNumber.HasValue)
                    .ToList();

                // If no text parses, the directory query is skipped.
                if (parsed.Count == 0)
                    return Array.Empty<StockPosition>();

                var sysNumbers = parsed.Select(p => p.SysNumber!.Value).Distinct().ToList();

                var serialDirectory = await beasContext.SerialNumbers
                    .AsNoTracking()
                    .Where(s => s.ItemCode == itemCode && s.SysNumber != null && sysNumbers.Contains(s.SysNumber.Value))
                    .Select(s => new { s.SysNumber, s.DistNumber })
                    .ToListAsync(ct);

                // When several rows share a SysNumber, the first DistNumber returned is used.
                var distNumberOf = serialDirectory
                    .GroupBy(s => s.SysNumber ?? 0)
                    .ToDictionary(g => g.Key, g => (g.First().DistNumber ?? "").Trim());

                // A SysNumber with no directory row keeps an empty distinct number.
                return parsed
                    .Select(p => new StockPosition(
                        p.BinCode,
                        p.BatchNum,
                        p.OnHand,
                        distNumberOf.TryGetValue(p.SysNumber!.Value, out var dist) ? dist : "",
                        p.SysNumber!.Value.ToString(global::System.Globalization.CultureInfo.InvariantCulture),
                        p.OnHand))
                    .ToArray();
            }

            // Тип учёта — Regular: без партии/серии.
            return aggregated
                .Select(p => new StockPosition(p.BinCode, null, 0, "", "", p.OnHand))
                .ToArray();
        }
    }
}
