/*
 * Summarizes transfer quantities as five decimals (planned, transferred, remaining, good and
 * rejected), each 0 until set.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class QcOrderTransferInfoDto
{
    public decimal PlannedQuantity { get; set; }
    public decimal TransferredQuantity { get; set; }
    public decimal RemainingQuantity { get; set; }
    public decimal GoodQuantity { get; set; }
    public decimal RejectedQuantity { get; set; }
}
