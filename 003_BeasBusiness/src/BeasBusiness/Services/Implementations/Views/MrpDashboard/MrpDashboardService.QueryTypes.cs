/*
 * Declares the internal row shapes used by MrpDashboardService, nested so that only the service
 * and its assembly can reach them. They cover scenario counts, one fact per item, totals per
 * group, eighteen weekly buckets, and detail flow lines with their totals by key, customer, work
 * order and day. Apart from WeekTotals, they are plain bags of settable properties with no logic.
 * Every property on them can be set, and only the members marked required must be supplied when
 * the object is created.
 */
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Models.Views.MrpDashboard;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

namespace BeasBusiness.Services.Implementations.Views.MrpDashboard;

public partial class MrpDashboardService : IMrpDashboardRepository
{
    /// <summary>
    /// Holds three counts for one scenario, each identified by ScenarioId. The planned, exploded
    /// and shortage counts are plain ints with no declared relation to each other.
    /// </summary>
    internal sealed class ScenarioResultCounts
    {
        public int ScenarioId { get; set; }
        public int ItemsPlanned { get; set; }
        public int ItemsExploded { get; set; }
        public int ItemsShortage { get; set; }
    }

    /// <summary>
    /// Holds one item's result line. ItemCode is required, so an object initializer that leaves it
    /// out will not compile. GroupCode and ProcurementMethod may be null, while the numeric fields
    /// default to zero.
    /// </summary>
    internal sealed class ResultFact
    {
        public required string ItemCode { get; set; }
        public short? GroupCode { get; set; }
        public string? ProcurementMethod { get; set; }
        public int State { get; set; }

        public decimal Deviation { get; set; }

        public decimal UnitPrice { get; set; }

        public int LeadTime { get; set; }

        public decimal OnHand { get; set; }

        public decimal Reservation { get; set; }

        public decimal PurchaseInflow { get; set; }

        public decimal ProductionInflow { get; set; }

        public decimal ProductionOutflow { get; set; }

        public decimal SalesDemand { get; set; }

        public decimal Balance { get; set; }
    }

    /// <summary>
    /// Holds totals for one group. Counts are ints, and the quantity and value figures are
    /// decimals. MaxShortageLeadTime is nullable, unlike ShortageLeadTime, so it can be left unset
    /// and stays distinct from zero.
    /// </summary>
    internal sealed class ResultGroupTotals
    {
        public short? GroupCode { get; set; }
        public string? FirstItemCode { get; set; }
        public int Rows { get; set; }
        public int Planned { get; set; }
        public int Healthy { get; set; }
        public int Shortage { get; set; }
        public int BelowMinimum { get; set; }
        public int OverMaximum { get; set; }
        public decimal HealthyQuantity { get; set; }
        public decimal ShortageQuantity { get; set; }
        public decimal BelowMinimumQuantity { get; set; }
        public decimal OverMaximumQuantity { get; set; }
        public decimal HealthyValue { get; set; }
        public decimal ShortageValue { get; set; }
        public decimal BelowMinimumValue { get; set; }
        public decimal OverMaximumValue { get; set; }
        public decimal OnHand { get; set; }
        public decimal StockValue { get; set; }
        public decimal Reservation { get; set; }
        public decimal PurchaseInflow { get; set; }
        public decimal ProductionInflow { get; set; }
        public decimal ProductionOutflow { get; set; }
        public decimal SalesDemand { get; set; }
        public decimal Balance { get; set; }
        public int ShortageToMake { get; set; }
        public int ShortageLeadTime { get; set; }
        public int? MaxShortageLeadTime { get; set; }
    }

    /// <summary>
    /// Holds eighteen weekly quantity columns and eighteen matching item counts as flat properties.
    /// The two methods below expose them as lists indexed from zero.
    /// </summary>
    internal sealed class WeekTotals
    {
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
        public int Week1Items { get; set; }
        public int Week2Items { get; set; }
        public int Week3Items { get; set; }
        public int Week4Items { get; set; }
        public int Week5Items { get; set; }
        public int Week6Items { get; set; }
        public int Week7Items { get; set; }
        public int Week8Items { get; set; }
        public int Week9Items { get; set; }
        public int Week10Items { get; set; }
        public int Week11Items { get; set; }
        public int Week12Items { get; set; }
        public int Week13Items { get; set; }
        public int Week14Items { get; set; }
        public int Week15Items { get; set; }
        public int Week16Items { get; set; }
        public int Week17Items { get; set; }
        public int Week18Items { get; set; }

        /// <summary>
        /// Builds a new list on each call with Week1 at index 0 and Week18 at index 17. For
        /// example, Week3 = 5 gives Quantities()[2] == 5. Because decimals are value types,
        /// changing the list does not change the properties.
        /// </summary>
        public List<decimal> Quantities() => [Week1, Week2, Week3, Week4, Week5, Week6, Week7, Week8, Week9,
            Week10, Week11, Week12, Week13, Week14, Week15, Week16, Week17, Week18];

        /// <summary>
        /// Uses the same order as Quantities, so index i of both lists refers to the same week.
        /// Adding or reordering a week means editing both lists in step, or the indices drift
        /// apart.
        /// </summary>
        public List<int> Items() => [Week1Items, Week2Items, Week3Items, Week4Items, Week5Items, Week6Items, Week7Items,
            Week8Items, Week9Items, Week10Items, Week11Items, Week12Items, Week13Items, Week14Items, Week15Items,
            Week16Items, Week17Items, Week18Items];
    }

    /// <summary>
    /// Holds one detail line for an item version and position, with separate Inflow and Outflow
    /// amounts. Date, DocEntry and the text fields can be null, while WorkOrder and
    /// WorkOrderPosition default to zero.
    /// </summary>
    internal sealed class DetailFlow
    {
        public string? FlowType { get; set; }
        public string? TableRef { get; set; }
        public string? Name { get; set; }
        public string? Info { get; set; }
        public required string ItemCode { get; set; }
        public required string ItemVersion { get; set; }
        public int Position { get; set; }
        public DateTime? Date { get; set; }
        public string? Approved { get; set; }
        public decimal Inflow { get; set; }
        public decimal Outflow { get; set; }
        public int WorkOrder { get; set; }
        public int WorkOrderPosition { get; set; }
        public int? DocEntry { get; set; }
    }

    /// <summary>
    /// Holds one quantity for an item version and position under an optional Key.
    /// </summary>
    internal sealed class KeyedQuantity
    {
        public string? Key { get; set; }
        public required string ItemCode { get; set; }
        public required string ItemVersion { get; set; }
        public int Position { get; set; }
        public decimal Quantity { get; set; }
    }

    /// <summary>
    /// Holds the totals for one Key and item version. Lines counts the lines added together, and
    /// FirstPosition stores a single position taken from among them.
    /// </summary>
    internal sealed class DetailTotals
    {
        public string? Key { get; set; }
        public required string ItemCode { get; set; }
        public required string ItemVersion { get; set; }
        public int FirstPosition { get; set; }
        public int Lines { get; set; }
        public decimal Quantity { get; set; }
    }

    /// <summary>
    /// Holds per-customer totals like DetailTotals, with CardCode and Name. LargestLine holds a
    /// single decimal kept next to the summed Quantity.
    /// </summary>
    internal sealed class CustomerDemandTotals
    {
        public string? CardCode { get; set; }
        public string? Name { get; set; }
        public required string ItemCode { get; set; }
        public required string ItemVersion { get; set; }
        public int FirstPosition { get; set; }
        public int Lines { get; set; }
        public decimal Quantity { get; set; }
        public decimal LargestLine { get; set; }
    }

    /// <summary>
    /// Holds totals grouped by work order and work-order position for one item version.
    /// </summary>
    internal sealed class WorkOrderDemandTotals
    {
        public int WorkOrder { get; set; }
        public int WorkOrderPosition { get; set; }
        public required string ItemCode { get; set; }
        public required string ItemVersion { get; set; }
        public int FirstPosition { get; set; }
        public int Lines { get; set; }
        public decimal Quantity { get; set; }
    }

    /// <summary>
    /// Holds totals for one date, which may be null. Lines and ApprovedLines sit beside separate
    /// supply, demand and flow counts and amounts. No field declares how those groups add up to the
    /// overall Inflow and Outflow.
    /// </summary>
    internal sealed class DetailDayTotals
    {
        public DateTime? Date { get; set; }
        public int Lines { get; set; }
        public int ApprovedLines { get; set; }
        public decimal Inflow { get; set; }
        public decimal Outflow { get; set; }
        public int SupplyLines { get; set; }
        public decimal SupplyInflow { get; set; }
        public int DemandLines { get; set; }
        public int FlowLines { get; set; }
        public decimal FlowInflow { get; set; }
        public decimal FlowOutflow { get; set; }
    }

    private sealed partial record PegCandidates(DetailRow Line, List<string> Codes, string? Fallback);
}
