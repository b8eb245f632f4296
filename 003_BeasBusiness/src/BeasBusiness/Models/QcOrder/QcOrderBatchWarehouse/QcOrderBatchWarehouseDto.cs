/*
 * Shows how much of a batch one warehouse holds, with a QC-warehouse flag.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderBatchWarehouse;

public class QcOrderBatchWarehouseDto
{
    public string WhsCode { get; set; } = "";
    public string? WhsName { get; set; }
    public decimal Quantity { get; set; }
    public bool IsQcWarehouse { get; set; }
}
