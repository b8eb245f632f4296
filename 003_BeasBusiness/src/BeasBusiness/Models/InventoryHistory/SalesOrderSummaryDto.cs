/*
 * Sales order summary keyed by DocEntry with a display DocNum, customer, total and open
 * quantities, document and ship dates, and status.
 */
namespace BeasBusiness.Models.InventoryHistory;

public class SalesOrderSummaryDto
{
  public int DocEntry { get; set; }

  public int DocNum { get; set; }

  public string? CustomerCode { get; set; }

  public string? CustomerName { get; set; }

  public decimal TotalQuantity { get; set; }

  public decimal OpenQuantity { get; set; }

  public DateTime? DocDate { get; set; }

  public DateTime? ShipDate { get; set; }

  public string? DocStatus { get; set; }
}
