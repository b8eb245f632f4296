/*
 * Serial number stock row with a numeric Status, an optional text StatusDescription and dates.
 */
namespace BeasBusiness.Models.InventoryHistory;

public class SerialNumberStockDto
{
  public string SerialNumber { get; set; } = string.Empty;

  public int Status { get; set; }

  public string? StatusDescription { get; set; }

  public DateTime? ManufacturingDate { get; set; }

  public DateTime? ExpirationDate { get; set; }
}
