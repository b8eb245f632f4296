/*
 * Holds the editable values of a resource and checks them with Validate, which gathers every
 * broken rule before failing. Passing isCreate makes Code and Description mandatory. On update,
 * null numeric fields are skipped because every range check is false for null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Resource;

internal class ResourceDomain
{
    public string? Code { get; set; }
    public string? Description { get; set; }

    public decimal? CapacityHoursPerDay { get; set; }
    public decimal? MachinePersonCount { get; set; }
    public decimal? TimeEfficiency { get; set; }
    public decimal? TransitionTime { get; set; }
    public int? PoolLimit { get; set; }
    public string? IsGroupResource { get; set; }

    /// <summary>
    /// Compares exactly and case-sensitively, so "y" or null means not a group resource.
    /// </summary>
    private bool IsPlaceholder =>
        IsGroupResource == "J" || IsGroupResource == "Y";

    public void Validate(bool isCreate)
    {
        var errors = new List<string>();

        // Code: required on create; LAG is reserved
        if (isCreate && string.IsNullOrWhiteSpace(Code))
        {
            errors.Add("Code is required.");
        }
        // Trimmed and compared ignoring case, so " lag " is rejected on both create and update. A
        // null Code on update skips this check.
        var normalizedCode = Code?.Trim();
        if (!string.IsNullOrEmpty(normalizedCode) && normalizedCode.Equals("LAG", StringComparison.OrdinalIgnoreCase))
        {
            errors.Add("Code 'LAG' is reserved and cannot be used.");
        }

        // Description: required on create, and must not be blank when provided on update
        if (isCreate || Description != null)
        {
            if (string.IsNullOrWhiteSpace(Description))
            {
                errors.Add("Description is required.");
            }
        }

        if (TimeEfficiency.HasValue && TimeEfficiency.Value <= 0)
        {
            errors.Add("Time efficiency must be greater than zero.");
        }

        // Null passes both tests. A group resource may have 0 hours, but 25 fails for every
        // resource, since the upper bound ignores IsPlaceholder.
        if ((CapacityHoursPerDay is <= 0 && !IsPlaceholder) || CapacityHoursPerDay > 24)
        {
            errors.Add("Capacity hours per day must be greater than 0 and at most 24.");
        }

        if (PoolLimit.HasValue && PoolLimit.Value < 0)
        {
            errors.Add("Pool limit must be greater than or equal to 0.");
        }

        // Null passes, and both 0 and 9999 are accepted.
        if (MachinePersonCount is < 0 or > 9999)
        {
            errors.Add("Machine / person count must be between 0 and 9999.");
        }

        if (TransitionTime.HasValue && TransitionTime.Value < 0)
        {
            errors.Add("Transition time must be greater than or equal to 0.");
        }

        if (errors.Count > 0)
        {
            // Throws one DataAnnotations ValidationException whose message joins every collected
            // message with spaces, so the caller sees all failures at once.
            throw new ValidationException(string.Join(" ", errors));
        }
    }
}
