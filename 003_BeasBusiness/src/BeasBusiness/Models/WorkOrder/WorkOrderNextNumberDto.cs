namespace BeasBusiness.Models.WorkOrder;

/// <summary>
/// Suggested is derived from Current and HighestInUse, so all three are returned together to show
/// why the suggestion may skip past the stored maximum.
/// </summary>
public class WorkOrderNextNumberDto
{
    /// <summary>The number the next created work order would land on.</summary>
    public int Suggested { get; set; }

    /// <summary>The number range's stored current maximum.</summary>
    public int Current { get; set; }

    /// <summary>The highest DocEntry actually in use.</summary>
    public int HighestInUse { get; set; }
}
