/*
 * Carries one operation a time receipt can be booked against, identified by the required DocEntry,
 * LineNumber and LineNumber2, with display names, resource, barcode and closed state.
 */
namespace BeasBusiness.Models.TimeReceipt;

public class TimeReceiptOperationDto
{
    public required int DocEntry {get; set;}
    public required int LineNumber {get; set;}
    public required int LineNumber2 {get; set;}
    public string? OrderName {get; set;}
    public string? CustomerName {get; set;}
    public string? ItemCode {get; set;}
    public string? ItemName {get; set;}
    public string? Activity {get; set;}
    public string? ResourceId {get; set;}
    public string? ResourceName {get; set;}
    public int? Barcode {get; set;}
    public bool Closed {get; set;}
    public bool? PositionClosed {get; set;}
}
