/*
 * Body of a stock transfer between a header-level FromWarehouse and ToWarehouse, with dates as
 * strings and StockTransferLines starting empty.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class SapStockTransferDto
{
    public string FromWarehouse { get; set; } = "";
    public string ToWarehouse { get; set; } = "";
    public string? DocDate { get; set; }
    public string? TaxDate { get; set; }
    public string? Comments { get; set; }
    public List<SapStockTransferLineDto> StockTransferLines { get; set; } = new();
}
