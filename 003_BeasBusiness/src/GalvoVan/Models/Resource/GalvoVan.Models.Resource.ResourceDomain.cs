/*
 * Holds the resource fields that need business checks and validates them in one pass. Validate
 * adds every failed rule to a list and, if the list is not empty, throws a single
 * ValidationException that joins all the messages. If every rule passes, it returns normally. When
 * isCreate is true, Code and Description are mandatory. On update, a null value means the field
 * was left out and is not checked.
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
    /// Only an exact "J" or "Y" counts as a group resource; lowercase, other values and null do
    /// not.
    /// </summary>
    private bool IsPlaceholder => IsGroupResource == "J" || IsGroupResource == "Y";

    public void Validate(bool isCreate)
    {
        List<string> errors = new List<string>();
        if (isCreate && string.IsNullOrWhiteSpace(Code))
        {
            errors.Add("Code is required.");
        }
        string? text = Code?.Trim();
        // Code is trimmed and compared ignoring case, so " lag " is rejected as reserved too. On
        // update, a null Code skips both Code checks.
        if (!string.IsNullOrEmpty(text) && text.Equals("LAG", StringComparison.OrdinalIgnoreCase))
        {
            errors.Add("Code 'LAG' is reserved and cannot be used.");
        }
        // On update, a null Description is skipped, but an empty or whitespace-only one is
        // rejected.
        if (isCreate || Description != null)
        {
            if (string.IsNullOrWhiteSpace(Description))
            {
                errors.Add("Description is required.");
            }
        }
        if (TimeEfficiency.HasValue && TimeEfficiency.Value <= 0m)
        {
            errors.Add("Time efficiency must be greater than zero.");
        }
        // For example, 0 passes when IsGroupResource is "Y" but fails otherwise. 24 passes, while
        // 24.5 fails even for a group resource.
        if ((CapacityHoursPerDay.HasValue && CapacityHoursPerDay.Value <= 0m && !IsPlaceholder) || (CapacityHoursPerDay.HasValue && CapacityHoursPerDay.Value > 24m))
        {
            errors.Add("Capacity hours per day must be greater than 0 and at most 24.");
        }
        if (PoolLimit.HasValue && PoolLimit.Value < 0)
        {
            errors.Add("Pool limit must be greater than or equal to 0.");
        }
        if ((MachinePersonCount.HasValue && MachinePersonCount.Value < 0m) || (MachinePersonCount.HasValue && MachinePersonCount.Value > 9999m))
        {
            errors.Add("Machine / person count must be between 0 and 9999.");
        }
        if (TransitionTime.HasValue && TransitionTime.Value < 0m)
        {
            errors.Add("Transition time must be greater than or equal to 0.");
        }
        if (errors.Count > 0)
        {
            // For example, a create call with no Code and no Description gives the message "Code
            // is required. Description is required."
            throw new ValidationException(string.Join(" ", errors));
        }
    }
}
