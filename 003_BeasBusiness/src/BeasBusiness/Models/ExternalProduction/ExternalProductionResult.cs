/*
 * Holds one page of external-production lines together with TotalCount, Page, PageSize and a
 * status Summary.
 */
namespace BeasBusiness.Models.ExternalProduction;

public class ExternalProductionResult
{
  public List<ExternalProductionLineDto> Results { get; set; } = [];

  public int TotalCount { get; set; }

  public int Page { get; set; }

  public int PageSize { get; set; }

  public ExternalProductionSummary Summary { get; set; } = new();
}
