/*
 * Carries one transit time between two resource codes, with its stamps. Both ids are required
 * members, so every instance names both ends.
 */
namespace BeasBusiness.Models.Resource.TransitTime
{
    public class TransitTimeDto
    {
        public required string SourceResourceId { get; set; }
        public required string DestinationResourceId { get; set; }
        public decimal? TransitTime { get; set; }
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
