/*
 * One goods issue line, with batches held as SapStockTransferBatchDto entries. BatchNumbers starts
 * empty, while SerialNumbers stays null until assigned, so code reading it must check for null.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class SapGoodsIssueLineDto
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
}
