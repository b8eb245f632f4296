namespace BeasBusiness.Models.WorkOrder;

/// <summary>
/// Request to build a work order from a precalculation; ItemCodes assigns fixed item codes to
/// result lines by their LineId.
/// </summary>
public class WorkOrderFromCalculationRequestDto
{
    public int PrecalculationId { get; set; }
    public decimal Quantity { get; set; }
    /// <summary>
    /// Left null when not sent, since it has no default, so readers must handle a missing list.
    /// </summary>
    public List<WorkOrderFromCalculationItemCodeDto>? ItemCodes { get; set; }
}

public class WorkOrderFromCalculationItemCodeDto
{
    /// <summary>RESULT line id to target (Blatt ID).</summary>
    public int LineId { get; set; }
    public string ItemCode { get; set; } = "";
}

public class WorkOrderFromCalculationMissingItemDto
{
    /// <summary>RESULT line id (Blatt ID) of an artikelscharfe Zeile without a fixed item code.</summary>
    public int LineId { get; set; }
    public string? Description { get; set; }
    public string? CostElementKind { get; set; }
}

/// <summary>
/// Outcome of a created work order: the new DocEntry plus counts of the BOM lines, operations and
/// resources written.
/// </summary>
public class WorkOrderFromCalculationResultDto
{
    public int DocEntry { get; set; }
    public int BomLineCount { get; set; }
    public int OperationCount { get; set; }
    public int ResourceCount { get; set; }
    public List<int> LineNumbers { get; set; } = new();
} 
