/*
 * Reports a created QC sample by charge id, document number and node id.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderCreation;

public class QcSampleCreatedDto
{
    public required string ChargeId { get; set; }
    public required int DocumentNumber { get; set; }
    public required string NodeId { get; set; }
    public int LineCount { get; set; }
}
