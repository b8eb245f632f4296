/*
 * Holds one scrap table header with the same properties as ScrapTableDB, minus its table mapping,
 * audit and permission attributes.
 */
using System;

namespace BeasBusiness.Models.Item.ScrapTable
{
    internal class ScrapTableDomain
    {
        public required string Code { get; set; }
        public string? Description { get; set; }
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
