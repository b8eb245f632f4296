using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.ProductCostingAnalysis;

// POST body for the work-order post-calculation.
public class WorkOrderPostCalculationRequestDto : ProductCostingAnalysisRequestDto
{
    [StringLength(100)]
    public string? Info { get; set; }
}
