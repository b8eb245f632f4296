/*
 * Returns a scrap table with its range rows nested in Ranges.
 */
using System.Collections.Generic;

namespace BeasBusiness.Models.Item.ScrapTable;

public class ScrapTableDto
{
    public required string Code { get; set; }
    public string? Description { get; set; }
    /// <summary>
    /// Has no initializer, so it stays null until set. ScrapTableRangeDto keeps From as double and
    /// the rest as decimal, as ScrapTableValueDB does.
    /// </summary>
    public List<ScrapTableRangeDto> Ranges { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}

public class ScrapTableRangeDto
{
    public double From { get; set; }
    public decimal To { get; set; }
    public decimal Quantity { get; set; }
    public decimal Percent { get; set; }
}
