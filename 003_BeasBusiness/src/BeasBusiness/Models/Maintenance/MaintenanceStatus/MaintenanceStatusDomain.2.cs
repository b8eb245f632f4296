/*
 * Validate checks every rule, collects each failure, and throws one ValidationException whose
 * message joins them with spaces, so a caller sees all problems at once.
 */
using System.Collections.Generic;
using System;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Maintenance.MaintenanceStatus;

internal class MaintenanceStatusDomain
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

        // Length is checked after Trim, so " ABC " counts as 3 characters; surrounding spaces
        // never trigger the 20-character error.
        if (string.IsNullOrWhiteSpace(StatusId))
            errors.Add("Status ID is required.");
        else if (StatusId.Trim().Length > 20)
            errors.Add("Status ID must not exceed 20 characters.");

        // A null value skips the check, since a lifted comparison with null is false; the same
        // holds for SetLockedReason.
        if (Description?.Length > 100)
            errors.Add("Description must not exceed 100 characters.");

        // A null percent matches neither pattern and passes; -1 or 101 fails.
        if (PercentId is < 0 or > 100)
            errors.Add("Percent must be between 0 and 100.");

        if (SetLockedReason?.Length > 200)
            errors.Add("Set-locked reason must not exceed 200 characters.");

        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }
}
