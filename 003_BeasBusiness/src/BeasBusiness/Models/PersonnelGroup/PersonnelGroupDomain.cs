/*
 * Input model for a personnel group, checked by Validate. Validate collects every failed rule and
 * then throws one ValidationException whose message joins the messages with single spaces, so a
 * caller sees all the problems at once.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Models.Validation;

namespace BeasBusiness.Models.PersonnelGroup;

internal class PersonnelGroupDomain
{
    public required string PersonnelGroup { get; set; }
    public string? Description { get; set; }

    public void Validate()
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(PersonnelGroup))
            errors.Add("Personnel group is required.");

        // The property pattern is false for null, so a null group gets the "required" message from
        // the blank check and not this length message.
        if (PersonnelGroup is { Length: > 20 })
            errors.Add("Personnel group must not exceed 20 characters.");

        if (!BeasIdentifier.IsValid(PersonnelGroup))
            errors.Add(BeasIdentifier.ErrorMessageFor("Personnel group") + ".");

        if (Description is { Length: > 100 })
            errors.Add("Description must not exceed 100 characters.");

        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }
}
