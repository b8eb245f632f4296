/*
 * Reports a stock transfer DocEntry, the transferred quantity and a MaterialTransfer integer.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class QcOrderTransferResultDto
{
    public int StockTransferDocEntry { get; set; }
    public decimal TransferredQuantity { get; set; }
    public int MaterialTransfer { get; set; }
}
