/*
 * Holds planned, transferred and remaining quantities, and computes none of them itself.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class QcOrderTransferInfoDto
{
    public decimal PlannedQuantity { get; set; }
    public decimal TransferredQuantity { get; set; }
    public decimal RemainingQuantity { get; set; }
}
