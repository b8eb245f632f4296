/*
 * Requests a QC order for one batch: ItemCode, DistNumber and WhsCode must be set, while quantity
 * and extra details are optional.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderCreation;

public class QcOrderFromBatchRequestDto
{
    public required string ItemCode { get; set; }
    public required string DistNumber { get; set; }
    public required string WhsCode { get; set; }
    public decimal? Quantity { get; set; }

    public string? CardCode { get; set; }
    public string? DrawingNumber { get; set; }
    public string? QcInfo { get; set; }
}
