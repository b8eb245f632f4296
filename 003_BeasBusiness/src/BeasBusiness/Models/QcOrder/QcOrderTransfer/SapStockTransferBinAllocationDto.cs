/*
 * Allocates a quantity to the bin given by BinAbsEntry. BinActionType is "batToWarehouse" unless
 * set.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class SapStockTransferBinAllocationDto
{
    public int BinAbsEntry { get; set; }
    public decimal Quantity { get; set; }
    public int SerialAndBatchNumbersBaseLine { get; set; }
    public string BinActionType { get; set; } = "batToWarehouse";
}
