/*
 * Carries an item version across the public API, with release and block as nullable integers.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Item.ItemVersion
{
    public class ItemVersionDto
    {
        /// <summary>
        /// Item code (max length 60).
        /// </summary>
        [MinLength(1)]
        public required string ItemCode { get; set; }

        /// <summary>
        /// Version (max length 20).
        /// </summary>
        [MinLength(1)]
        public required string Version { get; set; }

        public string? Description { get; set; }

        public string? DrawingNumber { get; set; }

        public string? StlItemCode { get; set; }

        public string? RoutingId { get; set; }

        public string? Status { get; set; }

        public int? Release { get; set; }

        public int? Block { get; set; }
    }
}
