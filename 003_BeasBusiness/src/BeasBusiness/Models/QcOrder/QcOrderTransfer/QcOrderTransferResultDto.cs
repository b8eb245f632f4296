/*
 * Returns the created transfer's DocEntry, the quantity moved, and the MaterialTransfer value.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class QcOrderTransferResultDto
{
    public int StockTransferDocEntry { get; set; }

    public decimal TransferredQuantity { get; set; }

    public int MaterialTransfer { get; set; }
}
