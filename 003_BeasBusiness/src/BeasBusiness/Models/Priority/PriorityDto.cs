/*
 * Exposes the priority fields without length limits. Validation rejects an empty PriorityId and
 * negative percentages: CapacityUtilizationPercent = -1 fails Range(0, double.MaxValue), while 0
 * passes.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Priority
{
    public class PriorityDto
    {
        /// <summary>
        /// There is no upper bound here, though the key column allows only 20 characters.
        /// </summary>
        [MinLength(1)]
        public required string PriorityId { get; set; }

        public string? Description { get; set; }

        [Range(0, double.MaxValue)]
        public decimal CapacityUtilizationPercent { get; set; }

        [Range(0, double.MaxValue)]
        public decimal TransitionTimePercent { get; set; }

        public int? PoolFactor { get; set; }

        public string? ImmediateOrder { get; set; }

        public DateTime? CreatedTimestamp { get; set; }

        public string? CreatedUser { get; set; }

        public DateTime? ModifiedTimestamp { get; set; }

        public string? ModifiedUser { get; set; }
    }
}
