/*
 * Carries the result of a usage lookup for one inspection plan: five required lists, one for each
 * kind of record that refers to the plan, plus the computed IsReferenced flag, which is true as
 * soon as any one list has an entry.
 */
namespace BeasBusiness.Models.QcInspectionPlan;

/// <summary>
/// Cross-reference data for an inspection plan: everything that still references
/// the plan identified by ItemCode + CustomerId.
/// </summary>
public class QcInspectionPlanCrossReferenceDto
{
    public required string ItemCode { get; set; }
    public required string CustomerId { get; set; }

    /// <summary>True if anything references the plan.</summary>
    public bool IsReferenced =>
        ItemAssignments.Count > 0 ||
        ItemRoutingOperations.Count > 0 ||
        WorkOrderOperations.Count > 0 ||
        OpenQcOrders.Count > 0 ||
        ParallelPlanUsages.Count > 0;

    /// <summary>
    /// All five lists are required, so every instance starts with each list set, and IsReferenced
    /// can read Count on them; an empty list means no usage of that kind.
    /// </summary>
    public required List<QcInspectionPlanItemAssignmentUsageDto> ItemAssignments { get; set; }

    public required List<QcInspectionPlanItemRoutingUsageDto> ItemRoutingOperations { get; set; }

    public required List<QcInspectionPlanWorkOrderOperationUsageDto> WorkOrderOperations { get; set; }

    public required List<QcInspectionPlanOpenQcOrderUsageDto> OpenQcOrders { get; set; }

    public required List<QcInspectionPlanParallelPlanUsageDto> ParallelPlanUsages { get; set; }
}

/// <summary>
/// One item assignment that uses the plan; every field except Number is nullable and stays null
/// when the row has no value for it.
/// </summary>
public class QcInspectionPlanItemAssignmentUsageDto
{
    public int Number { get; set; }
    public string? ItemCode { get; set; }
    public string? Type { get; set; }
    public string? CardCode { get; set; }
    public string? WhsCode { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public decimal? QuantityFrom { get; set; }
    public decimal? QuantityTo { get; set; }
}
