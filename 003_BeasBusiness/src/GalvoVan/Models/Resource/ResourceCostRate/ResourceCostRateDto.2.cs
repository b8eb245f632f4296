/*
 * Carries one cost rate to and from callers. Besides the amounts and stamps of ResourceCostRateDB,
 * it adds Description, ValidFrom, ValidTo and IsAssigned, which that entity has no columns for.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Resource.ResourceCostRate
{
    public class ResourceCostRateDto
    {
        /// <summary>
        /// Required also rejects empty or whitespace-only text.
        /// </summary>
        [Required]
        [StringLength(20)]
        public required string CostRate { get; set; }

        public string? Description { get; set; }
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
        public bool IsAssigned { get; set; }
        public decimal? Overhead { get; set; }
        public decimal? FullCost { get; set; }

        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
