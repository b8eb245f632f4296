/*
 * Carries an MRP scenario's settings, grouped by the wizard pages named in the inline comments
 * (Selections and Considerations), together with status and rights strings. Property initializers
 * set the defaults, so a freshly constructed instance already holds a usable configuration, with
 * many considerations switched on. MrpScenarioPeriodsDto wraps an ordered list of
 * MrpScenarioPeriodDto entries alongside OrderRecommendationBy and ShowWeeks.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace BeasBusiness.Models.MrpScenario
{
    /// <summary>
    /// Defaults come only from initializers. For example, `new MrpScenarioDto()` gives Summary
    /// "normal", PlanningEndDays 60, ItemFrom "", ItemTo "zzzzz", InflowInFutureDays 999 and
    /// ManualReturns "N". Bools without an initializer start false.
    /// </summary>
    public class MrpScenarioDto
    {
        public int Id { get; set; }

        /// <summary>
        /// Description has neither an initializer nor the required modifier, so a
        /// default-constructed instance holds null here.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Summary is a free string defaulting to "normal", not an enum, so nothing restricts its
        /// values.
        /// </summary>
        public string Summary { get; set; } = "normal";

        // Selections page
        public string? ForecastCodes { get; set; }

        public string? MpsCodes { get; set; }

        public int OrderRecommendationBy { get; set; }

        /// <summary>
        /// PlanningEndDays defaults to 60 but is nullable. PlanningEndDate is a separate nullable
        /// date with no default.
        /// </summary>
        public int? PlanningEndDays { get; set; } = 60;

        public DateTime? PlanningEndDate { get; set; }

        public string? Order { get; set; }

        public int? OrderPosition { get; set; }

        public int? BranchId { get; set; }

        public string? BranchName { get; set; }

        public string? FilterItemGroups { get; set; }

        public string? FilterMaterialGroups { get; set; }

        public string? FilterItemProperties { get; set; }

        public string? FilterUsers { get; set; }

        public int? FilterSalesItem { get; set; }

        public int? FilterPurchaseItem { get; set; }

        /// <summary>
        /// This string, like UserField1Sql–UserField4Sql, SalesOrderFilterSql and OwnTableSql, is
        /// carried as-is. The class neither checks nor transforms it.
        /// </summary>
        public string? FilterSql { get; set; }

        public bool OnlyWithPegging { get; set; }

        public bool DisplayZeroDemand { get; set; }

        public string? BitmapName { get; set; }

        public int? ColorId { get; set; }

        public string? ExecuteIn { get; set; }

        public bool CalculateSwitch { get; set; }

        public int? SortId { get; set; }

        /// <summary>
        /// ProposalBase, OrderRecommendationBy and the eighteen OrderProposalDay values are
        /// non-nullable ints that start at 0.
        /// </summary>
        public int ProposalBase { get; set; }

        /// <summary>
        /// Days 1 to 18 run in parallel with OrderProposalTitle1–18 and with the eighteen Week
        /// buckets of the result row.
        /// </summary>
        public int OrderProposalDay1 { get; set; }

        public int OrderProposalDay2 { get; set; }

        public int OrderProposalDay3 { get; set; }

        public int OrderProposalDay4 { get; set; }

        public int OrderProposalDay5 { get; set; }

        public int OrderProposalDay6 { get; set; }

        public int OrderProposalDay7 { get; set; }

        public int OrderProposalDay8 { get; set; }

        public int OrderProposalDay9 { get; set; }

        public int OrderProposalDay10 { get; set; }

        public int OrderProposalDay11 { get; set; }

        public int OrderProposalDay12 { get; set; }

        public int OrderProposalDay13 { get; set; }

        public int OrderProposalDay14 { get; set; }

        public int OrderProposalDay15 { get; set; }

        public int OrderProposalDay16 { get; set; }

        public int OrderProposalDay17 { get; set; }

        public int OrderProposalDay18 { get; set; }

        /// <summary>
        /// The titles are nullable and have no defaults, unlike the day values, which are ints
        /// starting at 0.
        /// </summary>
        public string? OrderProposalTitle1 { get; set; }

        public string? OrderProposalTitle2 { get; set; }

        public string? OrderProposalTitle3 { get; set; }

        public string? OrderProposalTitle4 { get; set; }

        public string? OrderProposalTitle5 { get; set; }

        public string? OrderProposalTitle6 { get; set; }

        public string? OrderProposalTitle7 { get; set; }

        public string? OrderProposalTitle8 { get; set; }

        public string? OrderProposalTitle9 { get; set; }

        public string? OrderProposalTitle10 { get; set; }

        public string? OrderProposalTitle11 { get; set; }

        public string? OrderProposalTitle12 { get; set; }

        public string? OrderProposalTitle13 { get; set; }

        public string? OrderProposalTitle14 { get; set; }

        public string? OrderProposalTitle15 { get; set; }

        public string? OrderProposalTitle16 { get; set; }

        public string? OrderProposalTitle17 { get; set; }

        public string? OrderProposalTitle18 { get; set; }

        // Considerations page
        public string ItemFrom { get; set; } = string.Empty;

        /// <summary>
        /// This defaults to "zzzzz", paired with ItemFrom's empty-string default.
        /// </summary>
        public string ItemTo { get; set; } = "zzzzz";

        public bool InventoryTransferRequests { get; set; }

        /// <summary>
        /// Several considerations default to true, so a caller wanting them off must set false
        /// explicitly.
        /// </summary>
        public bool WarehousesActive { get; set; } = true;

        public bool ChecksWarehouseMinimum { get; set; }

        public bool ChecksMinimumStock { get; set; } = true;

        public bool ConsiderBlockedProductionOrders { get; set; }

        public bool MinimumInventoryBreakdown { get; set; } = true;

        /// <summary>
        /// Unlike the neighbouring bools, this is a nullable string.
        /// </summary>
        public string? SubassemblyBreakdown { get; set; }

        public bool UnapprovedSalesOrders { get; set; }

        public bool GoodsReceiptFromProduction { get; set; } = true;

        public bool GoodsIssueForProduction { get; set; } = true;

        public bool ConsiderPlannedProductionOrders { get; set; } = true;

        public bool PlannedMaintenanceOrders { get; set; } = true;

        public bool RecurringSalesOrders { get; set; }

        public bool ConsiderProductionDemands { get; set; } = true;

        public bool SalesOrders { get; set; } = true;

        public bool SalesOrderReserveInvoices { get; set; } = true;

        public bool SalesSubassemblyBreakdown { get; set; } = true;

        public bool SalesBlanketAgreements { get; set; }

        public bool PurchaseOrders { get; set; } = true;

        public bool ValueUnapprovedPurchaseOrders { get; set; } = true;

        public bool PurchaseOrderReserveInvoices { get; set; } = true;

        /// <summary>
        /// This is a string defaulting to "N", not a bool, even though the flags around it are
        /// bools.
        /// </summary>
        public string ManualReturns { get; set; } = "N";

        public bool PurchaseOrderDemands { get; set; } = true;

        public bool ConsiderCalculation { get; set; }

        public string? UserField1Text { get; set; }

        public string? UserField2Text { get; set; }

        public string? UserField3Text { get; set; }

        public string? UserField4Text { get; set; }

        public string? UserField1Sql { get; set; }

        public string? UserField2Sql { get; set; }

        public string? UserField3Sql { get; set; }

        public string? UserField4Sql { get; set; }

        public string? SalesOrderFilterSql { get; set; }

        public bool ShowPurchaseQuotations { get; set; }

        public bool EvaluatePurchaseQuotations { get; set; }

        public bool ShowPurchaseRequests { get; set; }

        public bool EvaluatePurchaseRequests { get; set; }

        public bool PurchaseBlanketAgreements { get; set; }

        public bool ShowDraftPurchaseOrders { get; set; }

        public bool EvaluateDraftPurchaseOrders { get; set; }

        public bool RecurringPurchaseOrders { get; set; }

        /// <summary>
        /// SumPegging defaults to an empty string rather than null.
        /// </summary>
        public string SumPegging { get; set; } = string.Empty;

        public bool TracksVersions { get; set; }

        public bool CalculateLeadTime { get; set; } = true;

        /// <summary>
        /// LastCalculation, StartDate and EndDate are nullable, so they stay null until set.
        /// </summary>
        public DateTime? LastCalculation { get; set; }

        public string? CoverageCalculationOrder { get; set; }

        public bool ConsiderMultipleOrders { get; set; }

        public bool ConsiderOperationLink { get; set; } = true;

        public bool ConsiderProductionReceipts { get; set; } = true;

        /// <summary>
        /// This defaults to 999 and is nullable.
        /// </summary>
        public int? InflowInFutureDays { get; set; } = 999;

        public bool UseProductionReceiptReservation { get; set; } = true;

        public bool WarehouseFilterInTransactions { get; set; }

        public bool IncludeWarehouseStock { get; set; } = true;

        public bool ConsiderPurchaseOrderReceipts { get; set; } = true;

        public bool ConsiderDemands { get; set; } = true;

        public bool UseReservationBalance { get; set; } = true;

        public bool SecondaryDemandOfUnvaluedIssues { get; set; } = true;

        public bool GrossCalculation { get; set; }

        public bool LockedBatchesAvailable { get; set; } = true;

        public bool ResourceScheduling { get; set; }

        public string? OwnTableSql { get; set; }

        public bool OwnTableSubassemblyBreakdown { get; set; }

        /// <summary>
        /// The three rights values are plain nullable strings, and nothing here parses them.
        /// </summary>
        public string? RightsEdit { get; set; }

        public string? RightsView { get; set; }

        public string? RightsCalculate { get; set; }

        /// <summary>
        /// WarehouseCodes and ReplenishmentWarehouseCodes are single strings rather than lists.
        /// </summary>
        public string? WarehouseCodes { get; set; }

        public string? ReplenishmentWarehouseCodes { get; set; }

        public string? CalculationStatus { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public int? QuantityMultiLevel { get; set; }

        public int? TimeMultiLevel { get; set; }

        /// <summary>
        /// TotalLines is a non-nullable int starting at 0.
        /// </summary>
        public int TotalLines { get; set; }

        /// <summary>
        /// PriceCalculate is the last setting and defaults to true.
        /// </summary>
        public bool PriceCalculate { get; set; } = true;
    }

    /// <summary>
    /// Groups the period list with two ints. The list is IReadOnlyList, so holders of this object
    /// can't add or remove entries through it.
    /// </summary>
    public class MrpScenarioPeriodsDto
    {
        public int OrderRecommendationBy { get; set; }

        /// <summary>
        /// ShowWeeks is a plain int, unrelated in this code to the Periods count.
        /// </summary>
        public int ShowWeeks { get; set; }

        /// <summary>
        /// The required modifier forces every initializer to supply a list.
        /// </summary>
        public required IReadOnlyList<MrpScenarioPeriodDto> Periods { get; set; }
    }

    /// <summary>
    /// One period entry, where Index, not list position, carries its number.
    /// </summary>
    public class MrpScenarioPeriodDto
    {
        public int Index { get; set; }

        /// <summary>
        /// From and To are both nullable, so a period can lack either bound.
        /// </summary>
        public DateTime? From { get; set; }

        public DateTime? To { get; set; }

        /// <summary>
        /// This is a nullable title with no default.
        /// </summary>
        public string? Title { get; set; }
    }
}
