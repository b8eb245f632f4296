/*
 * Plain data carrier pairing a required program ID with an optional description, an optional menu
 * ID and a derived flag.
 */
namespace BeasBusiness.Models.Permission
{
    public class ProgramGroupAssignmentDto
    {
        public required string ProgramId { get; set; }

        public string? Description { get; set; }

        public string? MenuId { get; set; }

        public bool Derived { get; set; }
    }
}
