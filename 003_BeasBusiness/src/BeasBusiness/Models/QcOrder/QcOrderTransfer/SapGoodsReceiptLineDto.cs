/*
 * One goods receipt line: the same fields as an issue line plus DocumentLinesBinAllocations.
 * BatchNumbers starts empty, while SerialNumbers and the bin allocations stay null until assigned
 * and must be null-checked.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class SapGoodsReceiptLineDto
{
    public string ItemCode { get; set; } = "";
    public string WarehouseCode { get; set; } = "";
    public decimal Quantity { get; set; }
    public decimal? Price { get; set; }
    public int U_beas_basedocentry { get; set; }
    public int U_beas_baseline { get; set; }
    public string U_beas_basetype { get; set; } = "";
    public List<SapStockTransferBatchDto> BatchNumbers { get; set; } = new();
    public List<SapSerialNumberDto>? SerialNumbers { get; set; }
    public List<SapGoodsReceiptBinAllocationDto>? DocumentLinesBinAllocations { get; set; }
}
