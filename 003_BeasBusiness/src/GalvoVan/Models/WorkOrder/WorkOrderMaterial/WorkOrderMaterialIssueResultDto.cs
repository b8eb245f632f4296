namespace BeasBusiness.Models.WorkOrder.WorkOrderMaterial;

/// <summary>
/// The quantity fields are not nullable and read 0 unless set, including on a failed issue.
/// DocumentEntry is nullable and may stay null when Issued is false.
/// </summary>
public class WorkOrderMaterialIssueResultDto
{
    /// <summary>
    /// Indicates whether the issue was posted successfully.
    /// </summary>
    public bool Issued { get; set; }

    /// <summary>
    /// Resource key that describes the failure reason when <see cref="Issued"/> is <c>false</c>.
    /// </summary>
    public string? ReasonKey { get; set; }

    /// <summary>
    /// Raw reason detail that provides the low-level failure message when issuing fails.
    /// </summary>
    public string? ReasonDetail { get; set; }

    /// <summary>
    /// Document entry of the created inventory issue.
    /// </summary>
    public int? DocumentEntry { get; set; }

    /// <summary>
    /// Issued quantity.
    /// </summary>
    public decimal Quantity { get; set; }

    /// <summary>
    /// Warehouse code used for the issue.
    /// </summary>
    public string? WarehouseCode { get; set; }

    /// <summary>
    /// Booked quantity on the work order material position after the issue.
    /// </summary>
    public decimal BookedQuantity { get; set; }

    /// <summary>
    /// Remaining open quantity on the work order material position after the issue.
    /// </summary>
    public decimal OpenQuantity { get; set; }
}
