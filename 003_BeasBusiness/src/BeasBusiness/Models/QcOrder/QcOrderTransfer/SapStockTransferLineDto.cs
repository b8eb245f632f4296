/*
 * One stock transfer line with its own FromWarehouseCode and WarehouseCode, plus three
 * non-nullable U_beas_ members that read as 0 or an empty string until set. BatchNumbers starts
 * empty, while SerialNumbers and StockTransferLinesBinAllocations stay null until assigned, so
 * code reading them must handle null.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class SapStockTransferLineDto
{
    public string ItemCode { get; set; } = "";
    public string WarehouseCode { get; set; } = "";
    public string FromWarehouseCode { get; set; } = "";
    public decimal Quantity { get; set; }
    public int U_beas_basedocentry { get; set; }
    public int U_beas_baseline { get; set; }
    public string U_beas_basetype { get; set; } = "";
    public List<SapStockTransferBatchDto> BatchNumbers { get; set; } = new();
    public List<SapSerialNumberDto>? SerialNumbers { get; set; }
    public List<SapStockTransferBinAllocationDto>? StockTransferLinesBinAllocations { get; set; }
}
