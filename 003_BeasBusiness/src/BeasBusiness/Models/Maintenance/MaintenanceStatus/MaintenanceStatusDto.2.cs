/*
 * Transfer shape for a maintenance status, adding creation and change stamps to the domain fields.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Maintenance.MaintenanceStatus;

public class MaintenanceStatusDto
{
    public required string StatusId { get; set; }
    public string? Description { get; set; }
    /// <summary>
    /// Enforced only where DataAnnotations validation runs; MaintenanceStatusDomain.Validate
    /// applies the same 0 to 100 rule.
    /// </summary>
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
