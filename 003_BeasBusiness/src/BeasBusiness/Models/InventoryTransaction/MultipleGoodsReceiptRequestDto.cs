/*
 * Carries one goods-receipt document with several lines. The header keeps the transaction type,
 * work-order link, date and reference for all lines, and each line carries its own item, place,
 * batch, quantity, serials, dates, price, project and cost centre.
 */
namespace BeasBusiness.Models.InventoryTransaction;

public class MultipleGoodsReceiptRequestDto
{
    public string TransactionType { get; set; }
    public int? WorkOrderId { get; set; }
    public int? WorkOrderPositionId { get; set; }
    public int? BomLineId { get; set; }
    public DateTime? DocumentDate { get; set; }
    public string Reference { get; set; }
    /// <summary>
    /// Lines starts as an empty list, so a request without lines arrives empty rather than null.
    /// </summary>
    public List<GoodsReceiptLineRequestDto> Lines { get; set; } = new();
}

/// <summary>
/// Holds the per-item fields of GoodsReceiptRequestDto, without the type, work-order ids, date,
/// reference, entry reason and user fields.
/// </summary>
public class GoodsReceiptLineRequestDto
{
    public string ItemCode { get; set; } = "";
    public string ItemDescription { get; set; }
    public string Version { get; set; }
    public string WarehouseCode { get; set; }
    public string BinCode { get; set; }
    public string BatchNumber { get; set; }
    public decimal Quantity { get; set; }
    public string Notes { get; set; }
    public string SupplierSerial { get; set; }
    public string InternalSerial { get; set; }
    public DateTime? ManufacturingDate { get; set; }
    public DateTime? AdmissionDate { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public decimal? Price { get; set; }
    public string ProjectCode { get; set; }
    public string CostCenter { get; set; }
}
