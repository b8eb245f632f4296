using BeasBusiness.Models.Validation;

namespace BeasBusiness.Models.Personnel;

/// <summary>
/// Domain aggregate for BEAS_MENU_GROUP: a menu group header scoped by
/// <c>PROGRAMID</c> (composite PK with <c>MENUID</c>).
/// Program required, Group required and limited to 20 characters; description
/// limited to 255.
/// </summary>
internal class MenuGroupDomain
{
    /// <summary>web-program scope (part of the group PK)</summary>
    public required string ProgramId { get; set; }

    /// <summary>menu group id (PK segment, VARCHAR(20))</summary>
    public required string MenuId { get; set; }

    public string? DescriptionId { get; set; }

    /// <summary>Local field validation shared by create and update.</summary>
    public void Validate()
    {
        // All failures are collected and thrown together in one ValidationException, so the caller
        // sees every problem at once.
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(ProgramId))
            errors.Add("Program is required.");

        // The length check runs only when an id is present.
        if (string.IsNullOrWhiteSpace(MenuId))
            errors.Add("Group is required.");
        else if (MenuId.Length > 20)
            errors.Add("Group must not exceed 20 characters.");

        // This check is not chained to the ones above, so it is applied to every MenuId, and one
        // id can report more than one error.
        if (!BeasIdentifier.IsValid(MenuId))
            errors.Add(BeasIdentifier.ErrorMessageFor("Group") + ".");

        // A null description passes; only a non-null value over 255 characters fails.
        if (DescriptionId != null && DescriptionId.Length > 255)
            errors.Add("Description must not exceed 255 characters.");

        // Messages are joined by spaces. For example, two failures give "Program is required.
        // Group is required."
        if (errors.Count > 0)
            throw new System.ComponentModel.DataAnnotations.ValidationException(string.Join(" ", errors));
    }
}
