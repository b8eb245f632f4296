namespace BeasBusiness.Models.TimeReceipt;

/// <summary>
/// One component the booking consumed, with its warehouse stock — when
/// Available &lt; Requirement the desktop warns the operator before
/// posting.
/// </summary>
public class TimeReceiptShortageDto
{
    public required string ItemCode {get; set;}
    public string? ItemName {get; set;}
    public string? WarehouseCode {get; set;}
    public decimal Requirement {get; set;}
    public decimal Available {get; set;}
    /// <summary>
    /// Shortage is carried as its own value rather than computed from Requirement and Available in
    /// this class.
    /// </summary>
    public decimal Shortage {get; set;}
    public string? WarehouseUnit {get; set;}
}
