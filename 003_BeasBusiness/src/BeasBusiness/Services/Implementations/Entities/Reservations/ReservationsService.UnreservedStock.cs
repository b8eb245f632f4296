/*
 * Computes, for one item in one warehouse, how much stock at each bin and batch or serial position
 * is still free to reserve. A query builder is chosen by whether the Beas bin field is enabled and
 * by the item's batch or serial flag, and it turns its SQL rows into StockPosition records. The
 * item's reservations are loaded once and matched to each position in memory by trimmed batch key
 * and bin code. Quantities held by a caller-given work order position are split out so they do not
 * lower availability. A single reservation lookup by document entry and line number sits
 * alongside.
 */
using LinqKit;
using Microsoft.EntityFrameworkCore;

using BeasBusiness.Services;
using BeasBusiness.Models.Reservation;
using Microsoft.Extensions.Options;
using BeasBusiness.Services.Repositories.Entities;
using static BeasBusiness.Services.Repositories.Entities.IReservationsRepository;

namespace BeasBusiness.Services.Implementations.Entities.Reservations;

public partial class ReservationsService : IReservationsRepository
{
    /// <summary>
    /// Returns a reservation with the given document entry and line number, or null when none
    /// matches.
    /// </summary>
    public async Task<ReservationDto?> GetByKeyAsync(int docEntry, int lineNumber)
        => await Get().FirstOrDefaultAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber);

    /// <summary>
    /// Where the item is still there — the open reservations of the given own work order are added back,
    /// because SAP holds that back and the order can free the stock itself.
    /// </summary>
    public async Task<IReadOnlyList<UnreservedStockDto>> GetUnreservedStockAsync(string itemCode
                                                                               , string warehouseCode
                                                                               , WorkOrderReservationOwner? ownReservationsOf = null
                                                                               , CancellationToken ct = default)
    {
        // Every reservation of the item in the warehouse is loaded once, so each position below is
        // matched in memory against the same list instead of issuing a query per position.
        var reservations = await Get()
            .Where(r => r.ItemCode == itemCode && r.WarehouseCode == warehouseCode).ToListAsync(ct);

        // This flag picks the position builder and, in the matching below, decides whether
        // reservations that carry an RFID may count against a position.
        var beasBins = await IsBeasBinFieldEnabledAsync(itemCode, warehouseCode, ct);
        var positions = await StockPositionsAsync(itemCode, warehouseCode, beasBins, ct);

        // A null ownReservationsOf makes this false for every reservation, so nothing is split
        // out. A null base type compares as empty. A null BomLineId accepts any third base line,
        // otherwise the third base line must equal it.
        bool IsWorkOrderPosition(string? baseType, int? baseDocEntry, int? baseLineNum, int? baseLineNum2)
            => ownReservationsOf != null
            && (baseType ?? "").Trim() == WorkOrderBaseType
            && baseDocEntry == ownReservationsOf.WorkOrderId
            && baseLineNum == ownReservationsOf.PositionId
            && (!ownReservationsOf.BomLineId.HasValue || baseLineNum2 == ownReservationsOf.BomLineId);

        // Positions with zero or negative on-hand are dropped before matching and never appear in
        // the result.
        return positions
            .Where(p => p.OnHand > 0)
            .Select(p =>
            {
                // StockByBatch/StockBySerial carry neither the bin nor the RFID, hence without the Beas-Bintypen
                // attribute only the rows without an RFID match — otherwise the matching bin row would not be
                // counted and the creation row below would take over the stock position again.
                var appliedElsewhere = reservations.Where(r => (r.BatchNum ?? "").Trim() == p.ReservationKey
                                                            && (r.BinCode ?? "").Trim() == p.BinCode
                                                            && (beasBins || (r.Rfid ?? "").Trim() == "")).ToList();
                var reservedByWorkOrder = appliedElsewhere.Where(r => IsWorkOrderPosition(r.BaseType, r.BaseDocEntry, r.BaseLineNum, r.BaseLineNum2))
                        .Sum(r => r.Quantity ?? 0);
                // Example: OnHand 10 with matching reservations of 3 for the own work order and 4
                // for another gives ReservedByWorkOrder 3, Reserved 4 and Available 6. Available
                // is not clamped, so reservations above on-hand give a negative value.
                var reserved = appliedElsewhere.Sum(r => r.Quantity ?? 0) - reservedByWorkOrder;

                return new UnreservedStockDto
                {
                    ItemCode = itemCode, WarehouseCode = warehouseCode,
                    BinCode = p.BinCode, BinAbsEntry = p.BinAbsEntry, SysNumber = p.SysNumber, BatchNumber = p.BatchNumber,
                    OnHand = p.OnHand, Reserved = reserved, ReservedByWorkOrder = reservedByWorkOrder,
                    Available = p.OnHand - reserved
                };
            })
            .OrderBy(s => s.BinCode).ThenBy(s => s.BatchNumber)
            .ToList();
    }

    /// <summary>
    /// Without the Beas bin flag the plain per-warehouse rows are used. With it, the batch flag is
    /// checked before the serial flag, so an item carrying both is handled as batch-managed, and an
    /// item with neither gets Beas bin rows whose batch key is empty.
    /// </summary>
    async Task<StockPosition[]> StockPositionsAsync(string itemCode, string warehouseCode, bool binManaged, CancellationToken ct)
        => !binManaged
            ? await PlainPositionsAsync(itemCode, warehouseCode, binManaged, ct)
            : await (HasUdf(itemCode, OitmBatchFlag)   ? BatchPositionsAsync(itemCode, warehouseCode, binManaged, ct)
               : HasUdf(itemCode, OitmSerialFlag) ? SerialPositionsAsync(itemCode, warehouseCode, binManaged, ct)
               : BeasBinPositionsAsync(itemCode, warehouseCode, false, false, ct));

    async Task<StockPosition[]> PlainPositionsAsync(string itemCode, string warehouseCode, bool binManaged, CancellationToken ct)
    {
        // Each row gets an empty bin code, batch number and reservation key and system number 0,
        // so only reservations whose trimmed batch and bin are empty can match it. Item and
        // warehouse codes go through Esc before being inlined.
        var raw = await SqlQueryAsync<StockPosition>(ct, $"""
            SELECT TO_NVARCHAR('') AS "BinCode", T0."AbsEntry" AS "BinAbsEntry", TO_INT(0) AS "SysNumber",
                   TO_NVARCHAR('') AS "BatchNumber", TO_NVARCHAR('') AS "ReservationKey", T0."OnHandQty" AS "OnHand"
            FROM ITW1 T0
            WHERE T0."ItemCode" = '{Esc(itemCode)}' AND T0."WhsCode" = '{Esc(warehouseCode)}'
            """);
        return raw.ToArray();
    }

    async Task<StockPosition[]> BatchPositionsAsync(string itemCode, string warehouseCode, bool binManaged, CancellationToken ct)
    {
        // With bins, each row is a per-bin batch quantity joined to the batch's system and
        // distribution numbers and to the bin's code; without bins, per-batch quantities get an
        // empty bin code and bin entry 0. Either way the distribution number doubles as the
        // reservation key.
        var raw = binManaged
            ? await SqlQueryAsync<StockPosition>(ct, $"""
                SELECT T2."BinCode" AS "BinCode", T0."BinAbs" AS "BinAbsEntry", T1."SysNumber" AS "SysNumber",
                       T1."DistNumber" AS "BatchNumber", T1."DistNumber" AS "ReservationKey", T0."OnHandQty" AS "OnHand"
                FROM OBBQ T0
                JOIN OBTN T1 ON T1."AbsEntry" = T0."SnBMDAbs"
                JOIN OBIN T2 ON T2."AbsEntry" = T0."BinAbs"
                WHERE T0."ItemCode" = '{Esc(itemCode)}' AND T0."WhsCode" = '{Esc(warehouseCode)}'
                """)
            : await SqlQueryAsync<StockPosition>(ct, $"""
                SELECT TO_NVARCHAR('') AS "BinCode", TO_INT(0) AS "BinAbsEntry", T1."SysNumber" AS "SysNumber",
                       T1."DistNumber" AS "BatchNumber", T1."DistNumber" AS "ReservationKey", T0."Quantity" AS "OnHand"
                FROM OBTQ T0
                JOIN OBTN T1 ON T1."AbsEntry" = T0."MdAbsEntry"
                WHERE T0."ItemCode" = '{Esc(itemCode)}' AND T0."WhsCode" = '{Esc(warehouseCode)}'
                """);
        return raw.ToArray();
    }

    async Task<StockPosition[]> SerialPositionsAsync(string itemCode, string warehouseCode, bool binManaged, CancellationToken ct)
    {
        if (!binManaged)
        {
            var raw = await SqlQueryAsync<NumberQuantityRow>(ct, $"""
                SELECT T1."SysNumber" AS "SysNumber", T1."DistNumber" AS "DistNumber", T0."Quantity" AS "Quantity"
                FROM OSRQ T0
                JOIN OSRN T1 ON T1."AbsEntry" = T0."MdAbsEntry"
                WHERE T0."ItemCode" = '{Esc(itemCode)}' AND T0."WhsCode" = '{Esc(warehouseCode)}'
                """);
            // The reservation key is the serial's system number as text, so a reservation matches
            // only if its batch field holds that number.
            return raw.Select(r => new StockPosition("", 0, r.SysNumber, r.DistNumber, r.SysNumber.ToString(), r.Quantity)).ToArray();
        }
        // Same shape as above but per bin, taking the bin code from the join and the bin entry
        // from the quantity row.
        var binRaw = await SqlQueryAsync<BinNumberQuantityRow>(ct, $"""
            SELECT T2."BinCode" AS "BinCode", T0."BinAbs" AS "AbsEntry", T1."SysNumber" AS "SysNumber", T1."DistNumber" AS "DistNumber", T0."OnHandQty" AS "Quantity"
            FROM OSBQ T0
            JOIN OSRN T1 ON T1."AbsEntry" = T0."SnBMDAbs"
            JOIN OBIN T2 ON T2."AbsEntry" = T0."BinAbs"
            WHERE T0."ItemCode" = '{Esc(itemCode)}' AND T0."WhsCode" = '{Esc(warehouseCode)}'
            """);
        return binRaw.Select(r => new StockPosition(r.BinCode, r.AbsEntry, r.SysNumber, r.DistNumber, r.SysNumber.ToString(), r.Quantity)).ToArray();
    }

    async Task<StockPosition[]> BeasBinPositionsAsync(string itemCode, string warehouseCode, bool batchManaged, bool serialManaged, CancellationToken ct)
    {
        // Rows are grouped by trimmed bin code and trimmed batch text and their quantities summed,
        // so repeated rows for one pair collapse into a single position. The bin join also
        // requires the same warehouse code.
        var positions = (await SqlQueryAsync<BinQuantityRow>(ct, $"""
            SELECT T3."BinCode" AS "BinCode", T0."BatchNum" AS "BatchNum", T0."Quantity" AS "OnHand"
            FROM IBT1 T0
            JOIN OBIN T3 ON T3."AbsEntry" = T0."AbsEntry" AND T3."WhsCode" = T0."WhsCode"
            WHERE T0."ItemCode" = '{Esc(itemCode)}' AND T0."WhsCode" = '{Esc(warehouseCode)}'
            """))
            .GroupBy(r => (BinCode: r.BinCode.Trim(), BatchNum: r.BatchNum.Trim()))
            .Select(g => (g.Key.BinCode, g.Key.BatchNum, OnHand: g.Sum(r => r.OnHand)))
            .ToList();

        if (batchManaged)
        {
            var names = positions.Select(p => p.BatchNum).ToList();
            // A distribution number listed under several system numbers keeps the smallest; a null
            // one counts as 0.
            var sysNumberOf = (await SqlQueryAsync<NumberRow>(ct, $"""
                SELECT T0."DistNumber" AS "DistNumber", T0."SysNumber" AS "SysNumber"
                FROM OBTN T0
                WHERE T0."ItemCode" = '{Esc(itemCode)}' AND T0."DistNumber" IN ({Esc(names)!})
                """))
                .GroupBy(b => (b.DistNumber ?? "").Trim())
                .ToDictionary(g => g.Key, g => g.Min(b => b.SysNumber ?? 0));
            // A batch with no lookup row gets system number 0, and the batch text serves as both
            // batch number and reservation key.
            return positions.Select(p => new StockPosition(p.BinCode, 0, sysNumberOf.GetValueOrDefault(p.BatchNum), p.BatchNum, p.BatchNum, p.OnHand))
                            .ToArray();
        }

        if (serialManaged)
        {
            // Here the batch text is read as a serial system number; rows whose text is not an
            // integer are dropped entirely.
            var numbered = positions
                .Select(p => (p.BinCode, p.BatchNum, p.OnHand, SysNumber: int.TryParse(p.BatchNum, out var number) ? number : (int?)null))
                .Where(p => p.SysNumber.HasValue)
                .ToList();
            var sysNumbers = numbered.Select(p => p.SysNumber!.Value).ToList();
            // If a system number has several rows, the first row's trimmed distribution number is
            // used.
            var distNumberOf = (await SqlQueryAsync<NumberRow>(ct, $"""
                SELECT T0."DistNumber" AS "DistNumber", T0."SysNumber" AS "SysNumber"
                FROM OSRN T0
                WHERE T0."ItemCode" = '{Esc(itemCode)}' AND T0."SysNumber" IN ({string.Join(", ", sysNumbers)})
                """))
                .GroupBy(s => s.SysNumber ?? 0)
                .ToDictionary(g => g.Key, g => (g.First().DistNumber ?? "").Trim());
            // The shown serial number falls back to the raw batch text when no lookup row exists,
            // while the raw text stays the reservation key.
            return numbered.Select(p => new StockPosition(p.BinCode, 0, p.SysNumber!.Value, distNumberOf.GetValueOrDefault(p.SysNumber.Value, p.BatchNum), p.BatchNum, p.OnHand))
                           .ToArray();
        }

        // Batch text is discarded, so every row carries an empty key and matches only reservations
        // without a batch in the same bin.
        return positions.Select(p => new StockPosition(p.BinCode, 0, 0, "", "", p.OnHand)).ToArray();
    }

    /// <summary>
    /// ReservationKey is the value compared with a reservation's trimmed batch number, while
    /// BatchNumber is what callers see; the two differ for serials, where the key is the system
    /// number as text.
    /// </summary>
    private sealed record StockPosition(string BinCode, int BinAbsEntry, int SysNumber, string BatchNumber, string ReservationKey, decimal OnHand);

    private sealed record NumberQuantityRow(int SysNumber, string DistNumber, decimal Quantity);

    private sealed record BinNumberQuantityRow(string BinCode, int AbsEntry, int SysNumber, string DistNumber, decimal Quantity);

    private sealed record BinQuantityRow(string BinCode, string BatchNum, decimal OnHand);

    /// <summary>
    /// Both columns are nullable; the lookups above treat a null distribution number as empty and a
    /// null system number as 0.
    /// </summary>
    private sealed record NumberRow(string? DistNumber, int? SysNumber);
}
