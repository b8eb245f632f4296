/*
 * Transfer shape of a work-order status, carrying the domain fields plus created and modified
 * stamps, with attributes requiring a non-empty ID and a percent from 0 to 100.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderStatus;

public class WorkOrderStatusDto
{
    [MinLength(1)]
    public required string StatusId { get; set; }
    public string? Description { get; set; }
    [Range(0, 100)]
    public int? PercentId { get; set; }
    public bool Locked { get; set; }
    public int? SortId { get; set; }
    public bool SetLocked { get; set; }
    public string? SetLockedReason { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
