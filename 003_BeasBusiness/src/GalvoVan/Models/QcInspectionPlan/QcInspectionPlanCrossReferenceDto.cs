/*
 * Carries the result of a usage check for one inspection plan, identified by ItemCode and
 * CustomerId. It holds six lists, each naming the places of one kind that refer to the plan: item
 * assignments, operation catalogs, item routing operations, work order operations, open QC orders
 * and other plans. IsReferenced sums these up, so a caller fills all six lists and then reads one
 * flag.
 */
namespace BeasBusiness.Models.QcInspectionPlan;

public class QcInspectionPlanCrossReferenceDto
{
    public required string ItemCode { get; set; }
    public required string CustomerId { get; set; }
    /// <summary>
    /// The flag is computed on every read from the current lists and is never stored. It is false
    /// only when all six lists are empty. For example, five empty lists and one OpenQcOrders entry
    /// give true. Every list must be non-null here, because a null list makes the getter throw a
    /// NullReferenceException.
    /// </summary>
    public bool IsReferenced => ItemAssignments.Count > 0 || OperationCatalogs.Count > 0 ||
        ItemRoutingOperations.Count > 0 || WorkOrderOperations.Count > 0 || OpenQcOrders.Count > 0 ||
        ParallelPlanUsages.Count > 0;

    /// <summary>
    /// Each list is required, so it must be set in the initializer, even as an empty list when
    /// nothing of that kind was found.
    /// </summary>
    public required List<QcInspectionPlanItemAssignmentUsageDto> ItemAssignments { get; set; }
    public required List<QcInspectionPlanOperationCatalogUsageDto> OperationCatalogs { get; set; }
    public required List<QcInspectionPlanItemRoutingUsageDto> ItemRoutingOperations { get; set; }
    public required List<QcInspectionPlanWorkOrderOperationUsageDto> WorkOrderOperations { get; set; }
    public required List<QcInspectionPlanOpenQcOrderUsageDto> OpenQcOrders { get; set; }
    public required List<QcInspectionPlanParallelPlanUsageDto> ParallelPlanUsages { get; set; }
}

public class QcInspectionPlanItemAssignmentUsageDto
{
    public int Number { get; set; }
    public string? ItemCode { get; set; }
    public string? ItemName { get; set; }
    public string? Type { get; set; }
    public string? CardCode { get; set; }
    public string? WhsCode { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public decimal? QuantityFrom { get; set; }
    public decimal? QuantityTo { get; set; }
}

public class QcInspectionPlanOperationCatalogUsageDto
{
    public required string Code { get; set; }
    public string? Description { get; set; }
    public string? Resource { get; set; }
}

public class QcInspectionPlanItemRoutingUsageDto
{
    public required string ItemCode { get; set; }
    public int PositionId { get; set; }
    public string? PositionText { get; set; }
    public string? Operation { get; set; }
    public string? OperationDescription { get; set; }
    public string? Resource { get; set; }
}

public class QcInspectionPlanWorkOrderOperationUsageDto
{
    public int DocEntry { get; set; }
    public int LineNumber { get; set; }
    public int PosId { get; set; }
    public string? PositionText { get; set; }
    public string? Description { get; set; }
    public string? Resource { get; set; }
    /// <summary>
    /// Closed work order operations still sit in the list and still count toward IsReferenced,
    /// since that flag checks only list sizes.
    /// </summary>
    public bool Closed { get; set; }
}

public class QcInspectionPlanOpenQcOrderUsageDto
{
    public required string ChargeId { get; set; }
    public int DocumentNumber { get; set; }
    public int? DocEntry { get; set; }
    public string? ItemCode { get; set; }
    public string? Description { get; set; }
}

public class QcInspectionPlanParallelPlanUsageDto
{
    public required string ItemCode { get; set; }
    public required string CustomerId { get; set; }
    public string? Description { get; set; }
    public string? CardCode { get; set; }
    public string? RuleId { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
}
