/*
 * Monthly consumed and produced quantities; Year and Month identify the bucket and MonthName
 * labels it.
 */
namespace BeasBusiness.Models.InventoryHistory;

public class ConsumptionHistoryDto
{
  public int Year { get; set; }

  public int Month { get; set; }

  public string MonthName { get; set; } = string.Empty;

  public decimal ConsumedQty { get; set; }

  public decimal ProducedQty { get; set; }
}
