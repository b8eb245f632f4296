/*
 * Holds a work-order status in domain form and checks its field limits in a single pass.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderStatus;

internal class WorkOrderStatusDomain
{
    public required string StatusId { get; set; }
    public string? Description { get; set; }
    public int? PercentId { get; set; }
    public bool Locked { get; set; }
    public int? SortId { get; set; }
    public bool SetLocked { get; set; }
    public string? SetLockedReason { get; set; }

    /// <summary>
    /// Collects every failed rule before throwing, so one ValidationException carries all messages
    /// joined by spaces; a null Description, PercentId or SetLockedReason passes.
    /// </summary>
    public void Validate()
    {
        var errors = new List<string>();
        if (string.IsNullOrWhiteSpace(StatusId)) errors.Add("Status ID is required.");
        else if (StatusId.Trim().Length > 20) errors.Add("Status ID must not exceed 20 characters.");
        if (Description?.Length > 100) errors.Add("Description must not exceed 100 characters.");
        if (PercentId is < 0 or > 100) errors.Add("Percent must be between 0 and 100.");
        if (SetLockedReason?.Length > 200) errors.Add("Set-locked reason must not exceed 200 characters.");
        if (errors.Count > 0) throw new ValidationException(string.Join(" ", errors));
    }
}
