/*
 * Holds one material-requirement line for the cockpit: an item with its balance, unit of measure,
 * warehouse and version.
 */
namespace BeasBusiness.Models.Cockpit;

public class MaterialRequirementsDto
{
    public string ItemCode { get; set; } = string.Empty;
    public string? ItemName { get; set; }
    public decimal Balance { get; set; }
    public string? UnitOfMeasure { get; set; }
    public string? WarehouseId { get; set; }
    public string? Version { get; set; }
}
