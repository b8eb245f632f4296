/*
 * Defines the work order status entity over a shared status base, a domain shape that checks field
 * rules, and a public read shape. Validate collects every broken rule into one list and then
 * throws a single ValidationException whose message joins all of them with spaces. The read shape
 * adds creation and modification stamps that the domain shape lacks.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.BeasStatus;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.WorkOrder.WorkOrderStatus;

/// <summary>Work order status entity (BEAS_STATUS).</summary>
[PermissionResource("workorder-statuses", Category = "Production", Module = "Master Data")]
[Auditable("WorkOrderStatus", Category = "Production")]
internal class WorkOrderStatusDB : BeasStatusDB
{
}

/// <summary>Shared validation and view shape.</summary>
internal class WorkOrderStatusDomain
{
    public required string StatusId { get; set; }
    public string? Description { get; set; }
    public int? PercentId { get; set; }
    public bool Locked { get; set; }
    public int? SortId { get; set; }
    public bool SetLocked { get; set; }
    public string? SetLockedReason { get; set; }

    public void Validate()
    {
        var errors = new List<string>();

        // The blank check comes first. The length check uses the trimmed value, so "  ABC  "
        // counts as 3 characters, while the other length checks count raw length.
        if (string.IsNullOrWhiteSpace(StatusId))
            errors.Add("Status ID is required.");
        else if (StatusId.Trim().Length > 20)
            errors.Add("Status ID must not exceed 20 characters.");

        // A null Description makes the comparison null, which is not true, so an absent
        // description passes.
        if (Description?.Length > 100)
            errors.Add("Description must not exceed 100 characters.");

        // A null PercentId matches neither bound and passes; only set values outside 0 to 100,
        // such as -1 or 101, fail.
        if (PercentId is < 0 or > 100)
            errors.Add("Percent must be between 0 and 100.");

        if (SetLockedReason?.Length > 200)
            errors.Add("Set-locked reason must not exceed 200 characters.");

        // Throwing only after every check means one exception can report several problems
        // together, such as a missing Status ID and a percent of 150.
        if (errors.Count > 0)
            throw new global::System.ComponentModel.DataAnnotations.ValidationException(string.Join(" ", errors));
    }
}

/// <summary>Public read shape for BEAS_STATUS.</summary>
public class WorkOrderStatusDto
{
    /// <summary>
    /// MinLength(1) rejects an empty string, but unlike Validate it accepts a whitespace-only one.
    /// </summary>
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
