/*
 * One node of a batch trace tree: NodeId identifies the node and ParentNodeId refers to its
 * parent. NodeId, ItemCode, DistNumber and LinkType are required, so every initializer must set
 * them.
 */
namespace BeasBusiness.Models.BatchTracing;

public class BatchTraceNodeDto
{
    public required string NodeId { get; set; }
    public string? ParentNodeId { get; set; }
    public int Level { get; set; }
    public required string ItemCode { get; set; }
    public string? ItemName { get; set; }
    public required string DistNumber { get; set; }
    public int? SysNumber { get; set; }
    public int? AbsEntry { get; set; }
    public bool IsSerial { get; set; }
    public string? MnfSerial { get; set; }
    public decimal? Quantity { get; set; }
    public string? InventoryUoM { get; set; }
    public string? Version { get; set; }
    public string? Status { get; set; }
    public required string LinkType { get; set; }
    public bool NotExpanded { get; set; }
}
