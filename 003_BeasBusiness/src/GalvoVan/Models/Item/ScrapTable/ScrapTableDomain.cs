/*
 * Mirrors ScrapTableDB field for field, audit stamps included, without mapping attributes. Only
 * Code is required.
 */
namespace BeasBusiness.Models.Item.ScrapTable;

internal class ScrapTableDomain
{
    public required string Code { get; set; }
    public string? Description { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
