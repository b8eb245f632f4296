using BeasBusiness.Models.Validation;

namespace BeasBusiness.Models.Personnel;

/// <summary>
/// Menu-group header shape for the web client (BEAS_MENU_GROUP combobox rows):
/// id + optional description, scoped to a web program.
/// </summary>
public class MenuGroupLookupDto
{
    /// <summary>web-program scope the group belongs to (part of the group PK)</summary>
    public required string ProgramId { get; set; }

    /// <summary>menu group id (primary key, VARCHAR(20))</summary>
    [BeasIdentifier]
    public required string MenuId { get; set; }

    /// <summary>optional label (VARCHAR(255) NULL)</summary>
    public string? DescriptionId { get; set; }
}
