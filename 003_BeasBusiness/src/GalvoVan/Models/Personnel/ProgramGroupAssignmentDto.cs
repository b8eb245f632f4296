namespace BeasBusiness.Models.Personnel;

/// <summary>
/// Only ProgramId is required.
/// </summary>
public class ProgramGroupAssignmentDto
{
    public required string ProgramId { get; set; }
    public string? Description { get; set; }
    public string? MenuId { get; set; }
}
