/*
 * Assigns part of a receipt line's quantity to the bin given by BinAbsEntry.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class SapGoodsReceiptBinAllocationDto
{
    public int BinAbsEntry { get; set; }
    public decimal Quantity { get; set; }
    public int SerialAndBatchNumbersBaseLine { get; set; }
}
