/*
 * Transfer request summary: document ids and date, item, source and target warehouses, and
 * quantity.
 */
namespace BeasBusiness.Models.InventoryHistory;

public class TransferRequestSummaryDto
{
  public int DocEntry { get; set; }

  public int DocNum { get; set; }

  public DateTime? DocDate { get; set; }

  public string? ItemCode { get; set; }

  public string? FromWarehouse { get; set; }

  public string? ToWarehouse { get; set; }

  public decimal Quantity { get; set; }
}
