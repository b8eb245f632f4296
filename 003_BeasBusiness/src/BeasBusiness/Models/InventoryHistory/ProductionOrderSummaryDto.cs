/*
 * Production order summary identified by WoId, WoPosId and PosId, with Source, status, planned and
 * produced quantities, and due date.
 */
namespace BeasBusiness.Models.InventoryHistory;

public class ProductionOrderSummaryDto
{
  public int WoId { get; set; }

  public int WoPosId { get; set; }

  public int PosId { get; set; }

  public string Source { get; set; } = string.Empty;

  public string? Status { get; set; }

  public decimal PlannedQty { get; set; }

  public decimal ProducedQty { get; set; }

  public DateTime? DueDate { get; set; }
}
