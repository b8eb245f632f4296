/*
 * One line of MRP detail with OnHand, Inflow, Outflow and Balance amounts, plus Art, TableRef,
 * Name, Info and a date.
 */
namespace BeasBusiness.Models.InventoryHistory;

public class MrpDetailDto
{
  public string? Art { get; set; }

  public string? TableRef { get; set; }

  public string? Name { get; set; }

  public string? Info { get; set; }

  public decimal OnHand { get; set; }

  public decimal Inflow { get; set; }

  public decimal Outflow { get; set; }

  public decimal Balance { get; set; }

  public DateTime? Date { get; set; }
}
