/*
 * Client shape of a personnel group, with capacity figures and created/modified stamps not held by
 * PersonnelGroupDomain; all members except the group code are optional.
 */
namespace BeasBusiness.Models.PersonnelGroup
{
    public class PersonnelGroupDto
    {
        public required string PersonnelGroup { get; set; }
        public string? Description { get; set; }
        public decimal? MachinePersonCount { get; set; }
        public decimal? PlannedCapacityPerDay { get; set; }
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
