/*
 * Public form of a scrap table header, matching ScrapTableDomain; no length checks apply, so
 * ScrapTableDB's 20-character code limit is not checked here.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Item.ScrapTable
{
    public class ScrapTableDto
    {
        public required string Code { get; set; }
        public string? Description { get; set; }
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
