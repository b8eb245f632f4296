/*
 * Pairs a batch number with the quantity taken from it.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class SapStockTransferBatchDto
{
    public string BatchNumber { get; set; } = "";
    public decimal Quantity { get; set; }
}
