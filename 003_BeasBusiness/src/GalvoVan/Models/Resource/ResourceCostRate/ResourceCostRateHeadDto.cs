/*
 * Public cost-rate header with an optional validity window and audit stamps.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Resource.ResourceCostRate
{
    public class ResourceCostRateHeadDto
    {
        /// <summary>
        /// The required modifier forces initializers to set the code, and [Required] also rejects
        /// null or empty values during validation.
        /// </summary>
        [Required, StringLength(20)]
        public required string CostRate { get; set; }

        [StringLength(100)]
        public string? Description { get; set; }

        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }

        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
