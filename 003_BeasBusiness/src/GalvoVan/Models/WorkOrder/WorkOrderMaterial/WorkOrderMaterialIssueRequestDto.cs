namespace BeasBusiness.Models.WorkOrder.WorkOrderMaterial;

/// <summary>
/// Quantity is a plain decimal, so an omitted value arrives as 0, and no attribute here limits its
/// sign. Every other field may be null.
/// </summary>
public class WorkOrderMaterialIssueRequestDto
{
    /// <summary>
    /// Quantity that should be issued from the warehouse.
    /// </summary>
    public decimal Quantity { get; set; }

    /// <summary>
    /// Target warehouse code for the issue entry.
    /// </summary>
    public string? WarehouseCode { get; set; }

    /// <summary>
    /// Optional posting date for the inventory issue.
    /// </summary>
    public DateTime? DocumentDate { get; set; }

    /// <summary>
    /// Optional project reference for the inventory entry.
    /// </summary>
    public string? ProjectCode { get; set; }

    /// <summary>
    /// Optional cost center for the inventory entry.
    /// </summary>
    public string? CostCenter { get; set; }

    /// <summary>
    /// Optional entry reason code for the inventory entry.
    /// </summary>
    public string? EntryReason { get; set; }
}
