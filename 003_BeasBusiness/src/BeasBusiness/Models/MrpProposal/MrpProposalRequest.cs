using System.ComponentModel.DataAnnotations;
using BeasBusiness.Models.PurchaseRequest;

namespace BeasBusiness.Models.MrpProposal;

/// <summary>
/// One call covers many proposal lines of a single scenario; an empty Lines list yields an empty
/// result.
/// </summary>
public class MrpCreateRequestsDto
{
    public int ScenarioId { get; set; }
    public List<MrpCreateRequestLineDto> Lines { get; set; } = new();
}

public class MrpCreateRequestLineDto
{
    [StringLength(50)]
    public required string ItemCode { get; set; }

    // Item version the line was planned for; on create it overrides version resolution
    [StringLength(20)]
    public string ItemVersion { get; set; } = ""; // empty = use the item's current version

    // Requirement date of the proposal; becomes the due date of the procurement request
    public DateTime? DeliveryDate { get; set; }

    // Order quantity to request
    public decimal Quantity { get; set; }
    /// <summary>
    /// Selects the path for the line: C creates, U merges into an open request, R refreshes it;
    /// other values are not one of these three.
    /// </summary>
    [StringLength(1)]
    public string Action { get; set; } = ""; // C = create new, U = merge into an open request, R = refresh

    // Price for the request; null/empty = let SAP price the request
    [StringLength(20)]
    public string? Supplier { get; set; }
    /// <summary>
    /// When Price is null, Currency, IsGrossPrice and AgreementNumber are left for SAP pricing to
    /// decide.
    /// </summary>
    public decimal? Price { get; set; }
    [StringLength(20)]
    public string? Currency { get; set; }
    public bool IsGrossPrice { get; set; }
    public int? AgreementNumber { get; set; } // long-term agreement
}

/// <summary>
/// Lines end up in Created or Skipped; processing reports at most one failure, in Failed.
/// </summary>
public class MrpCreateRequestsResultDto
{
    public List<MrpCreatedRequestDto> Created { get; set; } = new();
    /// <summary>
    /// Skipped lines carry their reason and are not counted as failures.
    /// </summary>
    public List<MrpRequestLineOutcomeDto> Skipped { get; set; } = new();
    // First proposal failure; null when all proposals were processed
    public MrpRequestLineOutcomeDto? Failed { get; set; }
}

public class MrpCreatedRequestDto
{
    public required string ItemCode { get; set; }
    public string ItemVersion { get; set; } = "";
    public int RequestId { get; set; }
    public string Action { get; set; } = "";
}

public class MrpRequestLineOutcomeDto
{
    public required string ItemCode { get; set; }
    public string ItemVersion { get; set; } = "";
    // C, U or R
    public string Action { get; set; } = "";
    // Why the proposal line was skipped or failed
    public string Reason { get; set; } = "";
}

public class MrpItemPriceDto
{
    public decimal Price { get; set; }
    public string? Currency { get; set; }
}

/// <summary>
/// Base line pair used to tie a request to a line of its source document, with an optional quantity
/// and date.
/// </summary>
public class MrpLinkLineDto
{
    public string Label { get; set; } = "";
    public int BaseLine { get; set; }
    public int BaseLine2 { get; set; }
    public decimal? Quantity { get; set; }
    public DateTime? Date { get; set; }
}

// Pre-fill data for the "Make production request" dialog — the production-order defaults
// maintained with the same BEAS_DOC_BINDING endpoints used for production orders.
public class MrpMakeDefaultsDto
{
    public string? ProductionType { get; set; }
    public string? ProductionWarehouse { get; set; }
    public string? BinCode { get; set; }
    public string? ProductionLine { get; set; }
}

/// <summary>
/// Quantity and dates come from Lines; a production order sums them into one order, a production
/// request uses one dialog per line.
/// </summary>
public class MrpMakeRequestDto
{
    public int ScenarioId { get; set; }
    [StringLength(50)]
    public required string ItemCode { get; set; }

    // Item version the proposal was planned for; resolves the bill of materials.
    // Empty = use the item's current version.
    [StringLength(20)]
    public string ItemVersion { get; set; } = "";

    // "Production order" creates one order for the whole quantity;
    // "Production request" opens the step 2 dialog once per line.
    public MrpMakeDocument Document { get; set; }

    [StringLength(20)]
    public string? ProductionType { get; set; }
    [StringLength(20)]
    public string? Warehouse { get; set; }
    /// <summary>
    /// Length 228 matches the BINCODE column of the planned order table, so a bin code can be
    /// stored without truncation.
    /// </summary>
    [StringLength(228)]
    public string? BinCode { get; set; }
    [StringLength(50)]
    public string? ProductionLine { get; set; }

    [StringLength(20)]
    public string? Customer { get; set; }
    [StringLength(100)]
    public string? Info { get; set; }

    public MrpLinkDto? Link { get; set; }

    public List<MrpRequestLineDto> Lines { get; set; } = new();
}

/// <summary>
/// Source document reference; BaseType is one character, matching the BaseType column of planned
/// orders.
/// </summary>
public class MrpLinkDto
{
    [StringLength(1)]
    public string BaseType { get; set; } = "";
    public int BaseDocEntry { get; set; }
    public int BaseDocNum { get; set; }
    public int BaseLine { get; set; }
    public int BaseLine2 { get; set; }
}

/// <summary>
/// WorkOrderEntry and WorkOrderNumber stay null unless a production order was created.
/// </summary>
public class MrpMakeResultDto
{
    // Set for a production request: number of the created production order
    public int? WorkOrderEntry { get; set; }
    public string? WorkOrderNumber { get; set; }

    // Request ids of the proposal lines covered by the request(s);
    // the proposal stays visible until these change type
    public List<int> RequestIds { get; set; } = new();
}

public class MrpPreassignRequestDto
{
    public int ScenarioId { get; set; }
    /// <summary>
    /// Only P, V and N are meaningful; SecurityDays is the buffer used with the chosen direction.
    /// </summary>
    [StringLength(1)]
    public string Method { get; set; } = ""; // P = pull, V = push forward, N = push backward
    public int SecurityDays { get; set; }
}

// A planned MRP document to be converted into a purchase request
public class MrpPurchaseRequestDto
{
    public int ScenarioId { get; set; }
    [StringLength(50)]
    public required string ItemCode { get; set; }

    // Item version the proposal was planned for; drives BOM resolution
    // and the purchase request reference number. Empty = current version.
    [StringLength(20)]
    public string ItemVersion { get; set; } = "";

    // Request only = beas internal requests, no SAP document
    public MrpPurchaseDocument Document { get; set; }

    // Optional overrides of defaults taken from the item
    [StringLength(20)]
    public string? Supplier { get; set; }
    public decimal? Price { get; set; }
    [StringLength(20)]
    public string? Currency { get; set; }
    public bool IsGrossPrice { get; set; }
    [StringLength(20)]
    public string? Warehouse { get; set; }
    /// <summary>
    /// Overrides the agreement taken from the item defaults.
    /// </summary>
    public int? AgreementNumber { get; set; } // blanket agreement id (req_agreement_no)

    // Source info written onto the created SAP document; takes precedence over info
    // derived from the planned document (incoming production order or sales quote)
    [StringLength(100)]
    public string? Info { get; set; }

    // Exploded BOM lines (used with PurchaseDocument.PurchaseOrder)
    public List<MrpRequestLineDto> Lines { get; set; } = new();
}

// An exploded BOM line to order: its required quantity and requirement date
public class MrpRequestLineDto
{
    public DateTime? DeliveryDate { get; set; }
    public decimal Quantity { get; set; }
}

public class MrpPurchaseResultDto
{
    /// <summary>
    /// Request ids that this conversion covers; DocumentKind and the document numbers stay null
    /// when only internal requests are made.
    /// </summary>
    public List<int> RequestIds { get; set; } = new();
    public PurchaseDocumentKind? DocumentKind { get; set; }
    public int? DocumentEntry { get; set; }
    public int? DocumentNumber { get; set; }
}

/// <summary>
/// A null Quantity leaves the slot quantity open while the date is still fixed.
/// </summary>
public class MrpSplitSlotDto
{
    public DateTime Date { get; set; }
    public decimal? Quantity { get; set; }
}

public class MrpSplitSlotsRequestDto
{
    public int ScenarioId { get; set; }
    [StringLength(50)]
    public required string ItemCode { get; set; }
    [StringLength(20)]
    public string ItemVersion { get; set; } = "";
    /// <summary>
    /// One-character split mode for dividing a proposal into delivery slots.
    /// </summary>
    [StringLength(1)]
    public string Split { get; set; } = "";
}

// A planned MRP document for the simulated stock transfer of a purchase proposal.
// Partner/due date/info are always taken from the source warehouse's default bin.
public class MrpTransferRequestDto
{
    public int ScenarioId { get; set; }
    [StringLength(50)]
    public required string ItemCode { get; set; }

    // Item version the proposal was planned for
    [StringLength(20)]
    public string ItemVersion { get; set; } = "";

    // Optional overrides; defaults are derived from the best source of the material
    [StringLength(8)]
    public string? FromWarehouse { get; set; }
    [StringLength(8)]
    public string? ToWarehouse { get; set; }
    [StringLength(15)]
    public string? Supplier { get; set; }

    // Source info written onto the created SAP document
    [StringLength(254)]
    public string? Info { get; set; }

    // Exploded BOM lines to transfer per level; a single entry for stand-alone items
    public List<MrpRequestLineDto> Lines { get; set; } = new();
}

public class MrpTransferResultDto
{
    /// <summary>
    /// DocumentEntry is always set on success; DocumentNumber may be missing.
    /// </summary>
    public int DocumentEntry { get; set; }
    public int? DocumentNumber { get; set; }
}

// Pre-fill data for the inventory transfer request dialog — the column labels and
// defaults the original BEAS ribbon handler pre-filled from P030 and ITEM_BINNING.
public class MrpTransferDefaultsDto
{
    public string? FromWarehouse { get; set; }
}

// Snapshot of the inventory transfer request sent from the planning dialog to SAP
public class SapInventoryTransferRequestDto
{
    /// <summary>
    /// Dates are sent as strings in the shape SAP expects, not as DateTime.
    /// </summary>
    public string DocDate { get; set; } = "";
    public string DueDate { get; set; } = "";
    public string FromWarehouse { get; set; } = "";
    public string ToWarehouse { get; set; } = "";
    public string? CardCode { get; set; }
    public string? Comments { get; set; }
    public List<SapInventoryTransferRequestLineDto> StockTransferLines { get; set; } = new();
}

public class SapInventoryTransferRequestLineDto
{
    public string ItemCode { get; set; } = "";
    public decimal Quantity { get; set; }
    public string FromWarehouseCode { get; set; } = "";
    public string WarehouseCode { get; set; } = "";
    /// <summary>
    /// User-defined field names are kept in the exact spelling SAP uses so the payload binds to
    /// those fields.
    /// </summary>
    public string U_beas_requestdel { get; set; } = "";
    public string? U_beas_ver { get; set; }
}
