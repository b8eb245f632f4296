/*
 * Input for a costing analysis. DocEntry and a non-negative LineNumber select the target, and
 * optional From/To bound the range. ProjectionQuantity must be zero or more. Type, Valuation and
 * IncludeOrders default to "S", "B" and true when a caller omits them.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.ProductCostingAnalysis;

public class ProductCostingAnalysisRequestDto
{
    [Required]
    public int DocEntry { get; set; }

    [Range(0, int.MaxValue)]
    public int LineNumber { get; set; }

    [StringLength(20)]
    public string? SchemaId { get; set; }

    public DateTime? From { get; set; }
    public DateTime? To { get; set; }

    [Range(0d, double.MaxValue)]
    public decimal ProjectionQuantity { get; set; }

    public string Type { get; set; } = "S";

    [StringLength(20)]
    public string Valuation { get; set; } = "B";
    public bool IncludeOrders { get; set; } = true;
    public bool MaterialAtPlannedCost { get; set; }

    [StringLength(20)]
    public string? CostRate { get; set; }
}
