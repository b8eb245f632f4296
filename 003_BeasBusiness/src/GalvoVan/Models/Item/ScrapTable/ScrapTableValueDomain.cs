/*
 * Same names and types as ScrapTableValueDB without mapping attributes. From stays a double, as in
 * that key column.
 */
namespace BeasBusiness.Models.Item.ScrapTable;

internal class ScrapTableValueDomain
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
