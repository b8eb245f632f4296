/*
 * Public shape of one range row. Unlike ScrapTableRangeDto, it carries ScrapTableCode and the
 * audit fields itself.
 */
namespace BeasBusiness.Models.Item.ScrapTable;

public class ScrapTableValueDto
{
    public required string ScrapTableCode { get; set; }
    public double From { get; set; }
    public decimal To { get; set; }
    public decimal Quantity { get; set; }
    public decimal Percent { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
