using System.ComponentModel.DataAnnotations;

namespace GalvoVan.Models.ProductCostingAnalysis;

// POST body for the work-order post-calculation.
public class WorkOrderPostCalculationRequestDto : ProductCostingAnalysisRequestDto
{
    [StringLength(100)]
    public string? Info { get; set; }
}
