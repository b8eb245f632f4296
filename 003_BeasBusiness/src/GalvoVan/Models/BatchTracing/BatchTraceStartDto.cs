namespace BeasBusiness.Models.BatchTracing;

// The resolved batch or serial number a trace starts from. OnHand is the current quantity.
public class BatchTraceStartDto
{
    public required string ItemCode { get; set; }
    public string? ItemName { get; set; }
    public required string DistNumber { get; set; }
    /// <summary>
    /// Unlike the node DTO, SysNumber and AbsEntry are not nullable here, since a start point is
    /// always a resolved batch row.
    /// </summary>
    public int SysNumber { get; set; }
    public int AbsEntry { get; set; }
    public bool IsSerial { get; set; }
    public string? Status { get; set; }
    public decimal OnHand { get; set; }
    public string? InventoryUoM { get; set; }
}
