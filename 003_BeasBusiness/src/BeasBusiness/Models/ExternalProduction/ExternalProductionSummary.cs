/*
 * Holds operation counts in total and for each ordering state, shown alongside a result page.
 */
namespace BeasBusiness.Models.ExternalProduction;

public class ExternalProductionSummary
{
  public int TotalOperations { get; set; }

  public int NotOrdered { get; set; }

  public int PartiallyOrdered { get; set; }

  public int FullyOrdered { get; set; }

  public int NotOrderable { get; set; }
}
