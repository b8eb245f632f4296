/*
 * Describes an inventory document to build QC orders from; the constants give single-letter
 * OrderType codes for manual, work order and purchase receipts and stock transfers.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderCreation;

public sealed record QcOrderFromInventoryDocumentRequest(
    string OrderType,
    int DocEntry,
    int? DocNum,
    DateTime DocumentDate,
    IReadOnlyList<QcOrderInventoryDocumentLine> Lines
)
{
    public const string ManualReceipt   = "M";
    public const string WorkOrderReceipt = "E";
    public const string StockTransfer   = "T";
    public const string PurchaseReceipt = "W";
}
