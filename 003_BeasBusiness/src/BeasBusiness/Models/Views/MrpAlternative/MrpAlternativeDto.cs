/*
 * Holds one alternative item row for an MRP position as plain properties with no logic.
 */
namespace BeasBusiness.Models.Views.MrpAlternative;

/// <summary>
/// One alternative item row of the MRP alternative position view.
/// </summary>
public class MrpAlternativeDto
{
    public required string ItemCode { get; set; }
    public string? ItemName { get; set; }
    public decimal? Inventory { get; set; }
    /// <summary>
    /// These quantities are non-nullable, so an unset value reads as zero, unlike the nullable
    /// Inventory and Match.
    /// </summary>
    public decimal Balance { get; set; }
    public string? Uom { get; set; }
    public decimal Inflow { get; set; }
    public decimal Outflow { get; set; }
    public string? Supplier { get; set; }
    public string? DrawingNumber { get; set; }
    public decimal NewQuantity { get; set; }
    public string? Info { get; set; }
    public string? Type { get; set; }
    public decimal Qty { get; set; }
    public decimal? Match { get; set; }
}
