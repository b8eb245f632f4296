/*
 * Lists the progression entries of a work-order operation as a total count and result rows. Each
 * row has an employee, a start date, the quantity made and a resource, all nullable.
 */
namespace BeasBusiness.Models.Cockpit;

public class WOOperationProgressionInfoDto
{
    public int Total { get; set; }
    public List<WOOperationProgressionInfoResults> Results { get; set; } = [];
}

public class WOOperationProgressionInfoResults
{
    public string? Employee { get; set; }
    public DateTime? StartDate { get; set; }
    public decimal? QuantityMade { get; set; }
    public string? Resource { get; set; }
}
