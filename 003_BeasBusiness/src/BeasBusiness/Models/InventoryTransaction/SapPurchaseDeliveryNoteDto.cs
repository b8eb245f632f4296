/*
 * Request body for posting a goods receipt against purchase-order lines to the Service Layer.
 * Unlike the issue, receipt and transfer bodies, it has no extension dictionary for extra header
 * fields. Its lines identify their item only through the base purchase-order line.
 */
namespace BeasBusiness.Models.InventoryTransaction;

/// <summary>
/// Body of a Service Layer goods receipt PO (PurchaseDeliveryNotes).
/// </summary>
public class SapPurchaseDeliveryNoteDto : ISapBeasOriginStamp
{
    /// <summary>
    /// Defaults to an empty string, so a body with no vendor set still serializes the property.
    /// </summary>
    public string CardCode { get; set; } = "";
    public string? DocDate { get; set; }
    public string? DocDueDate { get; set; }
    public string? TaxDate { get; set; }
    public string? NumAtCard { get; set; }
    public string? Comments { get; set; }
    public List<SapPurchaseDeliveryNoteLineDto> DocumentLines { get; set; } = new();
    public string? U_beas_version { get; set; }
    public string? U_beas_station { get; set; }
    public string? U_beas_type { get; set; }
    public string? U_beas_apporigin { get; set; }
    public string? U_beas_apporigin2 { get; set; }
}

/// <summary>
/// A line received against a purchase-order line (BaseType 22, BaseEntry, BaseLine).
/// </summary>
public class SapPurchaseDeliveryNoteLineDto
{
    public int LineNum { get; set; }
    /// <summary>
    /// No ItemCode or price is carried, so BaseType, BaseEntry and BaseLine, all zero by default,
    /// are the line's only link to its item.
    /// </summary>
    public int BaseType { get; set; }
    public int BaseEntry { get; set; }
    public int BaseLine { get; set; }
    public string? ItemDescription { get; set; }
    public decimal Quantity { get; set; }
    public string? WarehouseCode { get; set; }
    public string? U_beas_ver { get; set; }
    public List<SapDocumentBatchNumberDto> BatchNumbers { get; set; } = new();
    public List<SapDocumentSerialNumberDto> SerialNumbers { get; set; } = new();
    public List<SapDocumentBinAllocationDto> DocumentLinesBinAllocations { get; set; } = new();
}
