/*
 * Identifies one post-calculation run by document entry, line and CalcNrId.
 */
namespace BeasBusiness.Models.ProductCostingAnalysis;

public class WorkOrderPostCalculationRunDto
{
    public int DocEntry { get; set; }
    public int LineNumber { get; set; }
    public int CalcNrId { get; set; }
}
