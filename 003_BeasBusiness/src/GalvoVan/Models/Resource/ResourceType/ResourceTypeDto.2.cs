/*
 * Carries a resource type to callers. MinLength(1) rejects an empty Code but sets no maximum,
 * while the table column holds 20 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Resource.ResourceType
{
    public class ResourceTypeDto
    {
        [MinLength(1)]
        public required string Code { get; set; }
        public string? Description { get; set; }
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
