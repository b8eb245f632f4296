/*
 * Describes a project for display: a code that starts empty, plus an optional name, bitmap, colour
 * and status.
 */
namespace BeasBusiness.Models.InventoryTransaction;

public class InventoryTransactionProjectDto
{
    public string Code { get; set; } = "";
    public string? Name { get; set; }
    public string? Bitmap { get; set; }
    public int? Color { get; set; }
    public string? StatusText { get; set; }
    public int? StatusPercent { get; set; }
}
