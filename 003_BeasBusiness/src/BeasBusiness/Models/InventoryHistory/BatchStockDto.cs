/*
 * Batch stock row: batch number (empty by default, not null), quantity, dates and status.
 */
namespace BeasBusiness.Models.InventoryHistory;

public class BatchStockDto
{
  public string BatchNumber { get; set; } = string.Empty;

  public decimal Quantity { get; set; }

  public DateTime? ExpirationDate { get; set; }

  public DateTime? ManufacturingDate { get; set; }

  public string? Status { get; set; }
}
