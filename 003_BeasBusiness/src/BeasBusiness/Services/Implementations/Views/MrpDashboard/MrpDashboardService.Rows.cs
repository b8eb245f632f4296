using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Text.RegularExpressions;

namespace BeasBusiness.Services.Implementations.Views.MrpDashboard
{
    public partial class MrpDashboardService : IMrpDashboardRepository
    {
        /// <summary>
        /// Matches text that begins with "WO:", optional whitespace and two digit runs joined by a
        /// hyphen, and captures both runs. Only the start is anchored, so "WO: 120-3 extra" still
        /// matches, with groups 120 and 3. The static field compiles the pattern once and shares it
        /// across all instances.
        /// </summary>
        private static readonly Regex WorkOrderName = new(@"^WO:\s*(\d+)-(\d+)", RegexOptions.Compiled);

        // Sums the figures of all result groups; the longest shortage lead time is the maximum.
        private static ResultGroupTotals Total(List<ResultGroupTotals> groups) => new()
        {
            Rows = groups.Sum(g => g.Rows),
            Planned = groups.Sum(g => g.Planned),
            Healthy = groups.Sum(g => g.Healthy),
            Shortage = groups.Sum(g => g.Shortage),
            BelowMinimum = groups.Sum(g => g.BelowMinimum),
            OverMaximum = groups.Sum(g => g.OverMaximum),
            HealthyQuantity = groups.Sum(g => g.HealthyQuantity),
            ShortageQuantity = groups.Sum(g => g.ShortageQuantity),
            BelowMinimumQuantity = groups.Sum(g => g.BelowMinimumQuantity),
            OverMaximumQuantity = groups.Sum(g => g.OverMaximumQuantity),
            HealthyValue = groups.Sum(g => g.HealthyValue),
            ShortageValue = groups.Sum(g => g.ShortageValue),
            BelowMinimumValue = groups.Sum(g => g.BelowMinimumValue),
            OverMaximumValue = groups.Sum(g => g.OverMaximumValue),
            OnHand = groups.Sum(g => g.OnHand),
            StockValue = groups.Sum(g => g.StockValue),
            Reservation = groups.Sum(g => g.Reservation),
            PurchaseInflow = groups.Sum(g => g.PurchaseInflow),
            ProductionInflow = groups.Sum(g => g.ProductionInflow),
            ProductionOutflow = groups.Sum(g => g.ProductionOutflow),
            SalesDemand = groups.Sum(g => g.SalesDemand),
            Balance = groups.Sum(g => g.Balance),
            ShortageToMake = groups.Sum(g => g.ShortageToMake),
            ShortageLeadTime = groups.Sum(g => g.ShortageLeadTime),
            MaxShortageLeadTime = groups.Max(g => g.MaxShortageLeadTime)
        };

        // Per-(key, item, version) sums of the lines, ordered by item code, version
        // and first position.
        private static IQueryable<DetailTotals> TotalsByKey(IQueryable<KeyedQuantity> lines) =>
            lines.GroupBy(l => new { l.Key, l.ItemCode, l.ItemVersion })
                .Select(g => new DetailTotals
                {
                    Key = g.Key.Key,
                    ItemCode = g.Key.ItemCode,
                    ItemVersion = g.Key.ItemVersion,
                    FirstPosition = g.Min(l => l.Position),
                    Lines = g.Count(),
                    Quantity = g.Sum(l => l.Quantity)
                })
                .OrderBy(t => t.ItemCode)
                .ThenBy(t => t.ItemVersion)
                .ThenBy(t => t.FirstPosition);

        // A planned-order row with its weekly balances.
        internal sealed class ResultRow
        {
            /// <summary>
            /// Both are required, so every object initializer that creates a row must set the item
            /// code and the version.
            /// </summary>
            public required string ItemCode { get; set; }
            public required string ItemVersion { get; set; }
            public int? DirectItem { get; set; }
            public decimal OnHand { get; set; }
            public decimal Balance { get; set; }
            public decimal MinLevel { get; set; }
            public decimal MaxLevel { get; set; }
            public decimal Reservation { get; set; }
            public decimal PurchaseInflow { get; set; }
            public decimal ProductionInflow { get; set; }
            public decimal ProductionOutflow { get; set; }
            public decimal SalesDemand { get; set; }
            public decimal OrderQuantity { get; set; }
            public decimal? Price { get; set; }
            public string? Currency { get; set; }
            public string? CardCode { get; set; }
            public int? LeadTime { get; set; }
            public DateTime? DeliveryDate { get; set; }
            public DateTime? RequirementDate { get; set; }
            public DateTime? FirstDemand { get; set; }
            public int? Priority { get; set; }
            /// <summary>
            /// The eighteen weekly balance columns, which WeekValues reads together in order.
            /// </summary>
            public decimal Week1 { get; set; }
            public decimal Week2 { get; set; }
            public decimal Week3 { get; set; }
            public decimal Week4 { get; set; }
            public decimal Week5 { get; set; }
            public decimal Week6 { get; set; }
            public decimal Week7 { get; set; }
            public decimal Week8 { get; set; }
            public decimal Week9 { get; set; }
            public decimal Week10 { get; set; }
            public decimal Week11 { get; set; }
            public decimal Week12 { get; set; }
            public decimal Week13 { get; set; }
            public decimal Week14 { get; set; }
            public decimal Week15 { get; set; }
            public decimal Week16 { get; set; }
            public decimal Week17 { get; set; }
            public decimal Week18 { get; set; }
            public string? ItemName { get; set; }
            public short? GroupCode { get; set; }
            public string? ProcurementMethod { get; set; }
            public decimal? AvgPrice { get; set; }
            public string? Uom { get; set; }
            public int? ItemLeadTime { get; set; }

            /// <summary>
            /// Builds a new list on each call, with Week1 at index 0 through Week18 at index 17, so
            /// index i holds week i + 1. Changing the list does not change the properties.
            /// </summary>
            public List<decimal> WeekValues() =>
                new() { Week1, Week2, Week3, Week4, Week5, Week6, Week7, Week8, Week9, Week10, Week11, Week12, Week13, Week14, Week15, Week16, Week17, Week18 };
        }

        // One detail-graph row of a planned order: a receipt (positive inflow) or a
        // requirement (positive outflow) with the balance before and after it.
        internal sealed class DetailRow
        {
            /// <summary>
            /// Required like the result row's keys, so each detail line must carry its item code
            /// and version.
            /// </summary>
            public required string ItemCode { get; set; }
            public required string ItemVersion { get; set; }
            public int Position { get; set; }
            public string? FlowType { get; set; }
            public string? TableRef { get; set; }
            public string? Name { get; set; }
            public string? Info { get; set; }
            public DateTime? Date { get; set; }
            public DateTime? RequirementDate { get; set; }
            public decimal BalanceBefore { get; set; }
            public decimal BalanceAfter { get; set; }
            public decimal Inflow { get; set; }
            public decimal Outflow { get; set; }
            public int? DocEntry { get; set; }
            public int? LineNum { get; set; }
            public string? Supplier { get; set; }
            public string? WhsCode { get; set; }
            public string? Approved { get; set; }
            public decimal? DemandQty { get; set; }
            public decimal? CoveredQty { get; set; }
            /// <summary>
            /// WorkOrder and WorkOrderPosition default to zero, which HasWorkOrder treats as no
            /// work order.
            /// </summary>
            public int WorkOrder { get; set; }
            public int WorkOrderPosition { get; set; }

            /// <summary>
            /// True only when both numbers are positive. A row with a work order but position 0
            /// counts as having none.
            /// </summary>
            public bool HasWorkOrder => WorkOrder > 0 && WorkOrderPosition > 0;
            /// <summary>
            /// Supply and demand follow from the sign of the flows. A row with zero inflow and zero
            /// outflow is neither, and nothing here stops a row from being both.
            /// </summary>
            public bool IsSupply => Inflow > 0;
            public bool IsDemand => Outflow > 0;
            /// <summary>
            /// The comparisons are case-sensitive, and a null FlowType or TableRef makes the flag
            /// false. This flag and the table-based sales case below cannot both be true, because
            /// they require different TableRef values.
            /// </summary>
            public bool IsWorkOrderComponentDemand => FlowType == "S" && TableRef == "BEAS_FTSTL";

            /// <summary>
            /// FlowType "A" counts as sales-driven whatever its table. FlowType "S" counts only for
            /// the two tables listed.
            /// </summary>
            public bool IsSalesDrivenDemand =>
                FlowType == "A" || (FlowType == "S" && (TableRef == "ORDR" || TableRef == "OINV"));
        }

        // A pegging line with the item code its demand is attributed to.
        private sealed record PeggedLine(DetailRow Line, string PegItemCode);

        // A planned order of the expanded work order with the item it produces.
        internal sealed class WorkOrderProduct
        {
            /// <summary>
            /// ItemCode is nullable, so code that reads these products must allow a planned order
            /// without an item.
            /// </summary>
            public int DocEntry { get; set; }
            public int LineNumber { get; set; }
            public string? ItemCode { get; set; }
        }
    }
}
