/*
 * Holds private row shapes for MRP detail lines, production orders, sales and purchase orders and
 * transfer requests, and two read-only queries keyed by item code. The consumption query pulls the
 * last twelve months of inventory movements with transaction types 59 and 60 and totals them per
 * calendar month. The second query sums positive on-hand stock across warehouses flagged as
 * locked. Both queries go through the shared beasContext.
 */
using System.Globalization;
using BeasBusiness.Models.InventoryHistory;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

#pragma warning disable IDE0130
namespace BeasBusiness.Services.Implementations.Views.InventoryHistory;
#pragma warning restore IDE0130

public partial class InventoryHistoryService : IInventoryHistoryRepository
{
    private sealed class MrpDetailRow
    {
        public int Position { get; init; }
        public string? Art { get; init; }
        public string? TableRef { get; init; }
        public string? Name { get; init; }
        public string? Info { get; init; }
        public decimal? OnHand { get; init; }
        public decimal? Inflow { get; init; }
        public decimal? Outflow { get; init; }
        public decimal? Balance { get; init; }
        public DateTime? Date { get; init; }
    }

    /// <summary>
    /// Source starts as an empty string, so unlike the other text fields in these row shapes it is
    /// never null.
    /// </summary>
    private sealed class ProductionOrderRow
    {
        public int WoId { get; init; }
        public int WoPosId { get; init; }
        public int PosId { get; init; }
        public string Source { get; init; } = string.Empty;
        public string? Status { get; init; }
        public decimal? PlannedQty { get; init; }
        public decimal? ProducedQty { get; init; }
        public DateTime? DueDate { get; init; }
    }

    private sealed class SalesOrderRow
    {
        public int DocEntry { get; init; }
        public int DocNum { get; init; }
        public string? CustomerCode { get; init; }
        public string? CustomerName { get; init; }
        /// <summary>
        /// The quantities here are non-nullable, so a row built without them reads as zero rather
        /// than null.
        /// </summary>
        public decimal TotalQuantity { get; init; }
        public decimal OpenQuantity { get; init; }
        public DateTime? DocDate { get; init; }
        public DateTime? ShipDate { get; init; }
        public string? DocStatus { get; init; }
    }

    private sealed class PurchaseOrderRow
    {
        public int DocEntry { get; init; }
        public int DocNum { get; init; }
        public string? VendorCode { get; init; }
        public string? VendorName { get; init; }
        public decimal TotalQuantity { get; init; }
        public decimal OpenQuantity { get; init; }
        public DateTime? DocDate { get; init; }
        public DateTime? ShipDate { get; init; }
        public string? DocStatus { get; init; }
    }

    private sealed class TransferRequestRow
    {
        public int DocEntry { get; init; }
        public int DocNum { get; init; }
        public DateTime? DocDate { get; init; }
        public string? ItemCode { get; init; }
        public string? FromWarehouse { get; init; }
        public string? ToWarehouse { get; init; }
        public decimal? Quantity { get; init; }
    }

    public async Task<List<ConsumptionHistoryDto>> GetItemConsumptionHistoryAsync(
        string itemCode,
        CancellationToken cancellationToken = default)
    {
        // The cutoff is the same day of the month one year back and is inclusive, so the oldest
        // and current months are usually partial and the result can hold up to 13 month groups.
        var cutoff = DateTime.Today.AddMonths(-12);

        // Movements with no date are filtered out before grouping, and months with no matching
        // movements are absent from the list rather than reported as zero.
        var rows = await beasContext.SapInventoryMovements
            .AsNoTracking()
            .Where(m => m.ItemCode == itemCode
                     && (m.TransType == 59 || m.TransType == 60)
                     && m.DocDate != null && m.DocDate >= cutoff)
            .GroupBy(m => new { Year = m.DocDate!.Value.Year, Month = m.DocDate!.Value.Month })
            .Select(g => new
            {
                g.Key.Year,
                g.Key.Month,
                ProducedQty = g.Sum(x => x.TransType == 59 ? (x.InQty ?? 0m) : 0m),
                ConsumedQty = g.Sum(x => x.TransType == 60 ? (x.OutQty ?? 0m) : 0m)
            })
            .OrderBy(g => g.Year)
            .ThenBy(g => g.Month)
            .ToListAsync(cancellationToken);

        // Month names come from the invariant culture, so month 1 becomes "January" whatever the
        // server culture is.
        return rows.Select(r => new ConsumptionHistoryDto
        {
            Year = r.Year,
            Month = r.Month,
            MonthName = CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(r.Month),
            ProducedQty = r.ProducedQty,
            ConsumedQty = r.ConsumedQty
        }).ToList();
    }

    public async Task<decimal> GetLockedWarehouseOnHandAsync(
        string itemCode,
        CancellationToken cancellationToken = default)
    {
        // Only rows with positive OnHand count, so negative stock cannot lower the total. For
        // example, locked rows of 10, -2 and 0 give 10. When nothing matches, the sum is 0.
        return await beasContext.ItemWarehouses
            .Where(iw => iw.ItemCode == itemCode
                      && iw.OnHand != null && iw.OnHand > 0m
                      && beasContext.Warehouses.Any(w => w.WhsCode == iw.WhsCode && w.BeasLocked == "Y"))
            .SumAsync(iw => iw.OnHand ?? 0m, cancellationToken);
    }
}
