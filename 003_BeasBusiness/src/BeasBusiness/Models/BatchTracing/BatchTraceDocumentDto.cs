namespace BeasBusiness.Models.BatchTracing;

/// <summary>
/// One document touching a batch — a goods-issue / goods-receipt document line
/// (WorkOrderType 3/4/5) that issued the batch into a work order or received it
/// out of one.
/// </summary>
/// <remarks>
/// DocType is the BEAS X_DOCTYPE string ("WO" work-order phase, "QS" QC order).
/// The quantity is the signed BEAS_LAGERBEWEGUNGEN.QUANTITY (negative for an
/// issue, positive for a receipt out), kept account-signed like the rest of the
/// BEAS stock math. Identity (qty, warehouse, bin) always comes through; SAP
/// attribution fields are null when the referenced row is missing.
/// </remarks>
public class BatchTraceDocumentDto
{
    /// <summary>"WO" — issue phase; "QS" — receipt posted through the QC order; reserved types otherwise kept verbatim from X_DOCTYPE.</summary>
    public required string DocType { get; set; }


    /// <summary>SAP OWOR.DocEntry of the issuing work order; null when SAP has no matching production order.</summary>
    public int? DocEntry { get; set; }

    /// <summary>SAP production-order number, resolved alongside the document entry.</summary>
    public string? DocNum { get; set; }


    /// <summary>Document line the batch row is attached to.</summary>
    public int? LineNum { get; set; }

    /// <summary>
    /// Nullable because the referenced SAP row may be missing.
    /// </summary>
    public DateTime? DocDate { get; set; }

    /// <summary>Account-signed quantity (BEAS stock convention): goods issues are negative, goods receipts positive.</summary>
    public decimal Quantity { get; set; }


    /// <summary>
    /// Nullable in the type, although the class remarks say warehouse identity always comes
    /// through.
    /// </summary>
    public string? WhsCode { get; set; }


    /// <summary>Destination location of an outgoing movement.</summary>
    public string? ToLocation { get; set; }


    /// <summary>Business partner code, or the recipient work order on an outgoing batch document.</summary>
    public string? CardCode { get; set; }

    /// <summary>Business partner name, or the recipient work-order description on an outgoing batch document.</summary>
    public string? CardName { get; set; }


    /// <summary>BEAS_LAGERBEWEGUNGEN.PERS_ID — the worker who booked the movement.</summary>
    public string? PersonnelId { get; set; }

    /// <summary>
    /// Null when the personnel lookup for PersonnelId finds no match.
    /// </summary>
    public string? PersonnelName { get; set; }


    /// <summary>BEAS_LAGERBEWEGUNGEN.U_beas_station — the station the movement was booked at (a station code).</summary>
    public string? Station { get; set; }


    /// <summary>DocEntry of the production order the issue was booked against.</summary>
    public int? WorkOrderDocEntry { get; set; }

    /// <summary>Production-order number of the resolved work order; null when no issue row resolves to a WO.</summary>
    public string? WorkOrder { get; set; }

    /// <summary>Line of the working WO; null when not resolved.</summary>
    public int? WorkOrderLine { get; set; }

    /// <summary>BOM position of the working WO line; null when not resolved.</summary>
    public int? BomPosition { get; set; }

    /// <summary>DocEntry of the QC order; null when none is linked.</summary>
    public int? QcOrderDocEntry { get; set; }

    /// <summary>QC-order number of the resolved QC order; null when no QC-order entity is resolved.</summary>
    public string? QcOrder { get; set; }

    /// <summary>True when the QC order is cancelled — informational only.</summary>
    public bool QcOrderDeleted { get; set; }

    /// <summary>QC-order release-control flag; null when unknown.</summary>
    public bool? QcReleased {get;set;}

    /// <summary>The time receipt the movement was booked under, as a string.</summary>
    public string? TimeReceiptId { get; set; }

    /// <summary>The machine (resource) the time receipt was booked against, as a string.</summary>
    public string? ResourceId { get; set; }

    /// <summary>BEAS_LAGERBEWEGUNGEN.Ref2 — the free reference string.</summary>
    public string? Reference { get; set; }

    /// <summary>BEAS_LAGERBEWEGUNGEN.Comments — the free text (e.g. "Wareneingang PO 16217").</summary>
    public string? Notes { get; set; }


    /// <summary>Item code of the base part, when the row belongs to a base part.</summary>
    public string? BaseItemCode { get; set; }


    /// <summary>Sales-order reference.</summary>
    public string? SalesOrder { get; set; }


    /// <summary>SAP revision of the item.</summary>
    public string? ItemVersion { get; set; }

    /// <summary>BEAS revision of the item.</summary>
    public string? BeasVersion { get; set; }
}
