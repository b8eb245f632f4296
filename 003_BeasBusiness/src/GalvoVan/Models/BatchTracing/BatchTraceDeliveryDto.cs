/*
 * Describes one delivery line of a traced batch or serial number: the document, the business
 * partner, the item and the quantity with its inventory unit. ItemCode and DistNumber are
 * required, and AbsEntry may be null.
 */
namespace BeasBusiness.Models.BatchTracing;

public class BatchTraceDeliveryDto
{
    public int DocEntry { get; set; }
    public int DocNum { get; set; }
    public int Line { get; set; }
    public DateTime? DocDate { get; set; }
    public string? CardCode { get; set; }
    public string? CardName { get; set; }
    public string? Address { get; set; }
    public string? Address2 { get; set; }
    public required string ItemCode { get; set; }
    public required string DistNumber { get; set; }
    public int? AbsEntry { get; set; }
    public bool IsSerial { get; set; }
    public decimal Quantity { get; set; }
    public string? InventoryUoM { get; set; }
}
