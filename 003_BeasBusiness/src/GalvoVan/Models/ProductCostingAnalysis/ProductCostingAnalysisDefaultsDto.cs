/*
 * Carries the values that pre-fill a product costing analysis dialog: document entry, type,
 * valuation, date range and two flags. It also holds a set of line numbers, an optional schema id
 * for each line, and the price lists to choose from. All three lists start empty rather than null.
 */
using System.Collections.Generic;
using BeasBusiness.Models.Item.PriceList;

namespace BeasBusiness.Models.ProductCostingAnalysis;

// Defaults for the pre-filled evaluation dialog.
public class ProductCostingAnalysisDefaultsDto
{
    public int DocEntry { get; set; }
    public required string Type { get; set; }
    public required string Valuation { get; set; }
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    public bool IncludeOrders { get; set; }
    public bool MaterialAtPlannedCost { get; set; }
    public string? Order { get; set; }
    public List<int> LineNumbers { get; set; } = [];
    public List<ProductCostingAnalysisPositionSchemaDto> PositionSchemas { get; set; } = [];
    public List<PriceListDto> PriceLists { get; set; } = [];
}

public class ProductCostingAnalysisPositionSchemaDto
{
    public int LineNumber { get; set; }
    public string? SchemaId { get; set; }
}
