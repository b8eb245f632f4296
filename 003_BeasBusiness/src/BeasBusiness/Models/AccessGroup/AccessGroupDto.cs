namespace BeasBusiness.Models.AccessGroup;

/// <summary>
/// DTO for an access group.
/// </summary>
public class AccessGroupDto
{
    /// <summary>
    /// Defaults to an empty string so the DTO never carries a null code.
    /// </summary>
    public string Code { get; set; } = "";
    public string? Description { get; set; }
}
