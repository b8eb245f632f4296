/*
 * Carries one selectable tool position with its tool code and display text.
 */
namespace BeasBusiness.Models.TimeReceipt;

public class TimeReceiptToolDto
{
    public required int ToolPositionId {get; set;}
    public string? ToolCode {get; set;}
    public string? Display {get; set;}
}
