/*
 * One warehouse's quantity, with a flag marking whether it counts as a QC warehouse; WhsCode
 * defaults to empty.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderBatchWarehouse;

public class QcOrderBatchWarehouseDto
{
    public string WhsCode { get; set; } = "";
    public string? WhsName { get; set; }
    public decimal Quantity { get; set; }
    public bool IsQcWarehouse { get; set; }
}
