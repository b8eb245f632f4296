/*
 * Carries one selectable parallel position keyed by ToolPositionId, with display text, resource
 * and cost element.
 */
namespace BeasBusiness.Models.TimeReceipt;

public class TimeReceiptParallelPositionDto
{
    public required int ToolPositionId {get; set;}
    public string? Display {get; set;}
    public string? ResourceId {get; set;}
    public string? CostElementId {get; set;}
}
