/*
 * Answers stock and consumption questions for one item code with read-only queries against the
 * shared beasContext; tracking is turned off, so nothing loaded here is watched for saving.
 * GetCurrentStock adds up on-hand quantity across warehouses whose BeasLocked flag is not "Y".
 * GetConsumptionHistory totals inflow and outflow movements per calendar month over the last year.
 * The nested row classes are init-only shapes whose values are fixed once an object initializer
 * has run.
 */
using System.Globalization;
using BeasBusiness.Data;
using BeasBusiness.Helper;
using BeasBusiness.Models.BomCus;
using BeasBusiness.Models.BOMProduction;
using BeasBusiness.Models.Business.BOM;
using BeasBusiness.Models.Cogs;
using BeasBusiness.Models.Customer;
using BeasBusiness.Models.InventoryHistory;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemType3;
using BeasBusiness.Models.Item.ItemWarehouse;
using BeasBusiness.Models.ProductionHistory;
using BeasBusiness.Models.PurchHistory;
using BeasBusiness.Models.SapDocumentLine;
using BeasBusiness.Models.SapInventoryMovement;
using BeasBusiness.Models.SapProperty;
using BeasBusiness.Models.Vendor;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.InventoryHistory
{
    /// <summary>
    /// Read-only inventory history queries.
    /// </summary>
    public partial class InventoryHistoryService : IInventoryHistoryRepository
    {
        private sealed class MrpDetailRow
        {
            public int Position { get; init; }
            public string Art { get; init; }
            public string TableRef { get; init; }
            public string Name { get; init; }
            public string Info { get; init; }
            public decimal? OnHand { get; init; }
            public decimal? Inflow { get; init; }
            public decimal? Outflow { get; init; }
            public decimal? Balance { get; init; }
            public DateTime? Date { get; init; }
        }

        private sealed class ProductionOrderRow
        {
            /// <summary>
            /// Defaults to an empty string, so Source is non-null even when an initializer leaves
            /// it out.
            /// </summary>
            public string Source { get; init; } = string.Empty;
            public int WoId { get; init; }
            public int WoPosId { get; init; }
            public int PosId { get; init; }
            public string Status { get; init; }
            public decimal? PlannedQty { get; init; }
            public decimal? ProducedQty { get; init; }
            public DateTime? DueDate { get; init; }
        }

        private sealed class SalesOrderRow
        {
            public int DocEntry { get; init; }
            public int DocNum { get; init; }
            public string CustomerCode { get; init; }
            public string CustomerName { get; init; }
            public decimal TotalQuantity { get; init; }
            public decimal OpenQuantity { get; init; }
            public DateTime? DocDate { get; init; }
            public DateTime? ShipDate { get; init; }
            public string DocStatus { get; init; }
        }

        private sealed class PurchaseOrderRow
        {
            public int DocEntry { get; init; }
            public int DocNum { get; init; }
            public string VendorCode { get; init; }
            public string VendorName { get; init; }
            public decimal TotalQuantity { get; init; }
            public decimal OpenQuantity { get; init; }
            public DateTime? DocDate { get; init; }
            public DateTime? ShipDate { get; init; }
            public string DocStatus { get; init; }
        }

        private sealed class TransferRequestRow
        {
            public int DocEntry { get; init; }
            public int DocNum { get; init; }
            public DateTime? DocDate { get; init; }
            public string ItemCode { get; init; }
            public string FromWarehouse { get; init; }
            public string ToWarehouse { get; init; }
            public decimal? Quantity { get; init; }
        }

        /// <summary>
        /// A stock row with a null OnHand counts as zero.
        /// </summary>
        public async Task<decimal> GetCurrentStock(string itemCode, CancellationToken cancellationToken)
        {
            // The Any subquery keeps an item-warehouse row only if a warehouse with the same code
            // exists and its BeasLocked is not "Y". Rows for unknown warehouse codes are dropped.
            return await beasContext.ItemWarehouses
                .AsNoTracking()
                .Where(iw => iw.ItemCode == itemCode
                          && beasContext.Warehouses
                                .Any(w => w.WhsCode == iw.WhsCode && w.BeasLocked != "Y"))
                .Select(iw => iw.OnHand ?? 0m)
                .SumAsync(cancellationToken);
        }

        /// <summary>
        /// Returns one entry per year and month that has at least one matching movement, oldest
        /// first. Months with no movements are left out rather than filled with zeros.
        /// </summary>
        public async Task<List<ConsumptionHistoryDto>> GetConsumptionHistory(string itemCode, CancellationToken cancellationToken)
        {
            // DateTime.Today is the server's local date, and the cutoff is that same day one year
            // earlier. The oldest month is therefore only partly covered, and up to 13 month
            // groups can come back.
            var cutoff = DateTime.Today.AddMonths(-12);

            // The DocDate null check is what makes DocDate.Value safe in the grouping key. Within
            // a month, type 59 rows add to ProducedQty through InQty and type 60 rows add to
            // ConsumedQty through OutQty; a null quantity adds zero. For example, type 59 rows
            // with InQty 5 and null plus a type 60 row with OutQty 3 give ProducedQty 5 and
            // ConsumedQty 3.
            var rows = await beasContext.SapInventoryMovements
                .AsNoTracking()
                .Where(m => m.ItemCode == itemCode
                         && (m.TransType == 59 || m.TransType == 60)
                         && m.DocDate != null
                         && m.DocDate >= cutoff)
                .GroupBy(m => new { m.DocDate.Value.Year, m.DocDate.Value.Month })
                .Select(g => new
                {
                    g.Key.Year,
                    g.Key.Month,
                    ProducedQty = g.Sum(x => x.TransType == 59 ? x.InQty ?? 0 : 0),
                    ConsumedQty = g.Sum(x => x.TransType == 60 ? x.OutQty ?? 0 : 0)
                })
                .OrderBy(g => g.Year)
                .ThenBy(g => g.Month)
                .ToListAsync(cancellationToken);

            // The month name is added in memory after the query, using invariant culture. Month 1
            // always becomes "January", whatever the server's culture.
            return rows.Select(r => new ConsumptionHistoryDto
            {
                Year = r.Year,
                Month = r.Month,
                MonthName = CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(r.Month),
                ProducedQty = r.ProducedQty,
                ConsumedQty = r.ConsumedQty
            }).ToList();
        }
    }
}
