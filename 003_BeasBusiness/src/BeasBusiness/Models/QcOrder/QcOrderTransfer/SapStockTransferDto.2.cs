/*
 * Shapes a stock transfer with source and target warehouses on the header and again on each line
 * as FromWarehouseCode and WarehouseCode. The line values are set separately from the header ones.
 * Lines carry the same U_beas_base* reference fields as goods issue lines.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class SapStockTransferDto
{
    public string? DocDate { get; set; }
    public string FromWarehouse { get; set; } = "";
    public string ToWarehouse { get; set; } = "";
    public string? Comments { get; set; }
    public List<SapStockTransferLineDto> StockTransferLines { get; set; } = new();
}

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
}

/// <summary>
/// Shared by stock transfer and goods issue lines, each entry pairs one batch number with a
/// quantity.
/// </summary>
public class SapStockTransferBatchDto
{
    public string BatchNumber { get; set; } = "";
    public decimal Quantity { get; set; }
}
