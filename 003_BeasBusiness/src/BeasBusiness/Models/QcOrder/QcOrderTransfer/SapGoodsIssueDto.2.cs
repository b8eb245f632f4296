/*
 * Shapes a goods issue as a header with a string DocDate, whose format is whatever the caller
 * writes, plus lines. Each line names an item, warehouse and quantity, three U_beas_base*
 * reference fields and its batch split.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class SapGoodsIssueDto
{
    public string? DocDate { get; set; }
    public string? Comments { get; set; }
    public List<SapGoodsIssueLineDto> DocumentLines { get; set; } = new();
}

public class SapGoodsIssueLineDto
{
    public string ItemCode { get; set; } = "";
    public string WarehouseCode { get; set; } = "";
    public decimal Quantity { get; set; }
    public int U_beas_basedocentry { get; set; }
    public int U_beas_baseline { get; set; }
    public string U_beas_basetype { get; set; } = "";
    /// <summary>
    /// Reuses SapStockTransferBatchDto, so issue and transfer lines share one batch shape.
    /// </summary>
    public List<SapStockTransferBatchDto> BatchNumbers { get; set; } = new();
}
