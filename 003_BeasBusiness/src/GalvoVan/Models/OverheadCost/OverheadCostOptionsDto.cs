/*
 * Bundles settings for overhead cost editing: production valuation defaulting to "S", SaveAs
 * names, inventory flags and UDF labels.
 */
namespace BeasBusiness.Models.OverheadCost;

public class OverheadCostOptionsDto
{
    public string ProductionValuation { get; set; } = "S";

    public required List<OverheadCostSaveAsNameDto> SaveAsNames { get; set; }

    public bool ContinuousInventory { get; set; }

    public bool UseProdWip { get; set; }

    public required List<string> UdfLabels { get; set; }
}
