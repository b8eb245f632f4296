namespace BeasBusiness.Models.Personnel;

/// <summary>
/// Only ProgramId is required.
/// </summary>
public class ProgramGroupAssignmentDto
{
    public required string ProgramId { get; set; }
    public string? Description { get; set; }
    public string? MenuId { get; set; }

    /// <summary>
    /// True for programs that take their group from another program (terminal20 from terminal) and are not saved as rows of their own.
    /// </summary>
    public bool Derived { get; set; }
}
