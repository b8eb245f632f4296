/*
 * Records for creating QC orders from inventory document lines. Each input line carries an item,
 * warehouse, quantity, batch and version, with optional work-order and partner links. The result
 * splits lines into created orders and failures, both keyed by line number.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderCreation;

public sealed record QcOrderInventoryDocumentLine(
    int LineNum,
    string ItemCode,
    string WarehouseCode,
    decimal Quantity,
    string BatchNumber,
    string Version,
    string ProjectCode,
    int? WorkOrderId = null,
    int? WorkOrderPositionId = null,
    int? BomLineId = null,
    string? CardCode = null);

public sealed record QcOrderFromInventoryDocumentResult(
    IReadOnlyList<QcOrderCreatedFromDocument> Created,
    IReadOnlyList<QcOrderDocumentLineFailure> Failures)
{
    /// <summary>
    /// These extra line-number lists default to empty, so results built without them are still safe
    /// to read.
    /// </summary>
    public IReadOnlyList<int> LinesWithExistingOrder { get; init; } = Array.Empty<int>();
    public IReadOnlyList<int> LinesDecidedByClosedOrder { get; init; } = Array.Empty<int>();
}

public sealed record QcOrderCreatedFromDocument(
    int LineNum,
    string ChargeId,
    int DocEntry,
    string InspectionOrder,
    string BatchNumber);

public sealed record QcOrderDocumentLineFailure(
    int LineNum,
    string Message);
