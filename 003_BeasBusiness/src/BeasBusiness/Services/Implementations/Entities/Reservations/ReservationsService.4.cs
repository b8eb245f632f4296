/*
 * Computes the free stock of one item in one warehouse, one row per stock position. It reads the
 * item's batch and serial flags and the warehouse's bin setup, and from these picks one of four
 * position loaders. It then loads every type "S" reservation for the item and warehouse into
 * memory. For each position, it subtracts the reservations that share its batch, bin and RFID,
 * except those of the caller's own work order position. The result is sorted by bin and then
 * batch.
 */
using BeasBusiness.Models.Document;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Services.Implementations;
using BeasBusiness.Services.Implementations.Entities.Documents;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Entities.Reservations
{
    public partial class ReservationsService : IReservationsRepository
    {
        /// <summary>
        /// Passing null for ownReservationsOf makes every matching reservation count against the
        /// stock.
        /// </summary>
        public async Task<IReadOnlyList<UnreservedStockDto>> GetUnreservedStockAsync(
            string itemCode, string warehouseCode, WorkOrderReservationOwner? ownReservationsOf, CancellationToken ct)
        {
            var item = await beasContext.Items
                .AsNoTracking()
                .Where(i => i.ItemCode == itemCode)
                .Select(i => new { i.ManageBatchNumbers, i.ManageSerialNumbers })
                .FirstOrDefaultAsync(ct);
            // An unknown item code ends the call here with an empty list, and no stock or
            // reservation query runs.
            if (item is null)
                return Array.Empty<UnreservedStockDto>();

            // Only an exact "Y" turns a flag on, so a null or any other value counts as not
            // managed.
            bool batchManaged = (item.ManageBatchNumbers ?? "") == "Y";
            bool serialManaged = (item.ManageSerialNumbers ?? "") == "Y";
            // A BEAS bin row counts only when its BinType is set, non-empty and not "0", because a
            // null BinType is treated as "0".
            bool beasBins = await beasContext.BeasWarehouses.AsNoTracking().AnyAsync(b =>
                    b.WhsCode == warehouseCode
                    && (b.BinType ?? "0") != "0" && (b.BinType ?? "") != "",
                ct);
            bool warehouseBinManaged = false;
            // The warehouse's own bin flag is read only when no BEAS bins exist, so it stays false
            // whenever BEAS bins are used.
            if (!beasBins)
            {
                warehouseBinManaged = await beasContext.Warehouses.AsNoTracking().AnyAsync(w =>
                        w.WhsCode == warehouseCode && w.BinActivated == "Y",
                    ct);
            }

            // BEAS bins take precedence and receive both flags. Otherwise batch handling wins over
            // serial handling. For example, an item with both flags "Y" in a warehouse without
            // BEAS bins is loaded by BatchPositionsAsync.
            StockPosition[] positions = beasBins
                ? await BeasBinPositionsAsync(itemCode, warehouseCode, batchManaged, serialManaged, ct)
                : batchManaged
                    ? await BatchPositionsAsync(itemCode, warehouseCode, warehouseBinManaged, ct)
                    : serialManaged
                        ? await SerialPositionsAsync(itemCode, warehouseCode, warehouseBinManaged, ct)
                        : await PlainPositionsAsync(itemCode, warehouseCode, warehouseBinManaged, ct);

            // All matching reservations are fetched once and matched in memory per position.
            // Because only positive on-hand rows are kept before this subtraction, a returned
            // Quantity can still be zero or negative when reservations exceed stock.
            var reservations = await beasContext.Reservations.AsNoTracking()
                .Where(r => r.ReservationType == "S" && r.ItemCode == itemCode && r.WarehouseCode == warehouseCode)
                .Select(r => new
                {
                    r.BatchNum,
                    r.BinCode,
                    r.Rfid,
                    r.Quantity,
                    r.BaseType,
                    r.BaseDocEntry,
                    r.BaseLineNum,
                    r.BaseLineNum2
                })
                .ToListAsync(ct);

            // The reservations of the given own work order position (and BOM line, when one is
            // given) leave its stock free.
            bool IsOwn(string? baseType, int? baseDocEntry, int? baseLineNum, int? baseLineNum2)
                => ownReservationsOf != null
                && (baseType ?? "").Trim() == WorkOrderBaseType
                && baseDocEntry == ownReservationsOf.WorkOrderId
                && baseLineNum == ownReservationsOf.PositionId
                && (!ownReservationsOf.BomLineId.HasValue || baseLineNum2 == ownReservationsOf.BomLineId);

            // Rows with zero or negative stock are dropped. A null bin or RFID becomes an empty
            // string, so those rows sort first. The other reservations on a row's batch, bin and
            // RFID are taken off its quantity.
            return positions
                .Where(p => p.OnHand > 0)
                .Select(p => new UnreservedStockDto
                {
                    BatchNumber = p.Batch,
                    BinCode = p.BinCode ?? "",
                    Rfid = p.Rfid ?? "",
                    Quantity = p.OnHand - reservations
                        .Where(r => (r.BatchNum ?? "").Trim() == (p.Batch ?? "").Trim()
                            && (r.BinCode ?? "").Trim() == (p.BinCode ?? "").Trim()
                            && (r.Rfid ?? "").Trim() == (p.Rfid ?? "").Trim()
                            && !IsOwn(r.BaseType, r.BaseDocEntry, r.BaseLineNum, r.BaseLineNum2))
                        .Sum(r => r.Quantity ?? 0)
                })
                .OrderBy(s => s.BinCode)   // then-by batch
                .ThenBy(s => s.BatchNumber)
                .ToList();
        }
    }
}
