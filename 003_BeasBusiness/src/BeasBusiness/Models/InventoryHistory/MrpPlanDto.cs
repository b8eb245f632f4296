/*
 * MRP plan entry: number, description and last calculation time.
 */
namespace BeasBusiness.Models.InventoryHistory;

public class MrpPlanDto
{
  public int Nr { get; set; }

  public string? Description { get; set; }

  public DateTime? LastCalculation { get; set; }
}
