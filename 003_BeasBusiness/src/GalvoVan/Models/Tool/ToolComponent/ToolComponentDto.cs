/*
 * Carries one component line without the parent tool code. It adds the component's description,
 * drawing number and kind, none of which are columns of ToolComponentDB.
 */
using System;

namespace BeasBusiness.Models.Tool.ToolComponent;

public class ToolComponentDto
{
    public int PositionId { get; set; }
    public required string ComponentCode { get; set; }
    public decimal? Quantity { get; set; }
    public string? Info { get; set; }
    public string? ComponentDescription { get; set; }
    public string? ComponentDrawingNumber { get; set; }
    public string? ComponentKind { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
