/*
 * Returns the created QC order's three-part key, the one QcOrderLineDB points to, plus its
 * DocEntry, InspectionOrder and sample and line counts.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderCreation;

public class QcOrderFromBatchResultDto
{
    public required string ChargeId { get; set; }
    public int DocumentNumber { get; set; }
    public required string NodeId { get; set; }

    public int DocEntry { get; set; }
    public required string InspectionOrder { get; set; }
    public int SampleCount { get; set; }
    public int LineCount { get; set; }
}
