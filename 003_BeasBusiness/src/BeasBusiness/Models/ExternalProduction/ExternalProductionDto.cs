using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using BeasBusiness.Others.Shared;

namespace BeasBusiness.Models.ExternalProduction;

/// <summary>
/// One external-processing (Fremdbearbeitung) operation — a BOR7/BOR8 work-order node
/// (<c>resourceType = "fremdbearbeitung"</c>) — together with its linked purchasing
/// position. Surfaces the operation data (Produktion module) and the embedded
/// purchasing-order fields (Einkauf module) in a single payload.
/// </summary>
public class ExternalProductionLineDto
{
    // ===== Operation (arbeitsauftrag) — Produktion =====

    public int WorkOrderId { get; set; }
    public int WorkOrderPositionId { get; set; }
    public int OperationId { get; set; }
    public int? SortId { get; set; }

    /// <summary>Order the external-processing work order is anchored to.</summary>
    public string? SalesOrder { get; set; }
    public string? ProducedItemCode { get; set; }
    public string? ProducedItemDescription { get; set; }
    public string? ProjectCode { get; set; }
    public int? BranchId { get; set; }

    /// <summary>SAP <c>WOR8.ResourceId</c> — e.g. <c>fremdbearbeitung</c>.</summary>
    public string? ResourceId { get; set; }

    /// <summary>SAP <c>WOR8.OperationType</c> — e.g. <c>Fremdbearbeitung</c>.</summary>
    public string? OperationType { get; set; }
    public string? Description { get; set; }
    public string? LongDescription { get; set; }
    public string? QualityControlId { get; set; }

    /// <summary>True when at least one material requirement (<c>WOR9</c>) is assigned.</summary>
    public bool HasAssignedMaterial { get; set; }

    // ===== Embedded purchasing (WORDR arbeitsauftragbestellung row) — Einkauf =====

    public string? SupplierCode { get; set; }
    public string? SupplierName { get; set; }
    public string? PurchaseItemCode { get; set; }
    public string? PurchaseItemName { get; set; }

    /// <summary>SAP <c>WORDR.CheckAmount</c> — planned/requested quantity.</summary>
    public decimal PlannedQuantity { get; set; }

    /// <summary>SAP <c>WORDR.DocAmount</c> — quantity destined for the PO; &gt; 0 means ordered.</summary>
    public decimal OrderedQuantity { get; set; }

    /// <summary>SAP <c>WORDR.OpenAmount</c> — remaining quantity to be ordered; &gt; 0 ⇒ orderable.</summary>
    public decimal OpenQuantity { get; set; }

    public string? Unit { get; set; }
    public decimal UnitFactor { get; set; }

    /// <summary>SAP <c>WORDR.Price</c>.</summary>
    public decimal Price { get; set; }
    public decimal PricePer { get; set; }
    public string? Currency { get; set; }
    public decimal MinimumPrice { get; set; }
    public decimal ShippingPrice { get; set; }
    public int ShippingPricePer { get; set; }
    public DateTime? DeliveryDate { get; set; }
    public string? WarehouseCode { get; set; }
    public string? BlockedReasonKey { get; set; }

    /// <summary>
    /// True when nothing is left to order for this operation; set independently of OpenQuantity, so
    /// the two are not kept in step by this type.
    /// </summary>
    public bool IsFullyOrdered { get; set; }
}

/// <summary>Request body for ordering an operation via standard SAP <c>PurchaseOrders</c>.</summary>
public class ExternalProductionOrderRequest
{
    /// <summary>
    /// Quantity to put on the purchase order line, in the unit given by Unit and UnitFactor.
    /// </summary>
    public decimal Quantity { get; set; }
    public string? SupplierCode { get; set; }
    public string? PurchaseItemCode { get; set; }
    public string? Description { get; set; }
    public string? Unit { get; set; }
    public decimal? UnitFactor { get; set; }
    public decimal? Price { get; set; }
    public string? Currency { get; set; }
    public string? WarehouseCode { get; set; }
    public string? ProjectCode { get; set; }

    /// <summary>
    /// Accepts more date formats than the default System.Text.Json DateTime parsing, so clients may
    /// send dates in other shapes.
    /// </summary>
    [JsonConverter(typeof(FlexibleDateTimeConverter))]
    public DateTime? DeliveryDate { get; set; }

    [JsonConverter(typeof(FlexibleDateTimeConverter))]
    public DateTime? DocumentDate { get; set; }

    /// <summary>
    /// When true the document is created as a draft rather than a posted purchase order; IsDraft on
    /// the result reports which happened.
    /// </summary>
    public bool AsDraft { get; set; }
}

/// <summary>
/// Result of ordering an operation via standard SAP.
/// </summary>
public class ExternalProductionOrderResultDto
{
    /// <summary>
    /// False means nothing was ordered; ReasonKey and ReasonDetail then carry why, and
    /// DocumentEntry and DocumentNumber may stay null.
    /// </summary>
    public bool Ordered { get; set; }
    public string? ReasonKey { get; set; }
    public string? ReasonDetail { get; set; }
    public int? DocumentEntry { get; set; }
    public int? DocumentNumber { get; set; }
    public bool IsDraft { get; set; }
    public decimal Quantity { get; set; }
    public string? SupplierCode { get; set; }
    /// <summary>
    /// Ordered and open quantities after the request, so the caller can refresh the line without
    /// reloading it.
    /// </summary>
    public decimal OrderedQuantity { get; set; }
    public decimal OpenQuantity { get; set; }
}

/// <summary>
/// SAP Business One Purchase Order payload DTO for creating documents via the
/// standard (non-Simulations) purchase-order path. Carries the external-processing
/// cross-document triple (<see cref="SapPurchaseOrderLineDto.U_belnrid"/>,
/// <see cref="SapPurchaseOrderLineDto.U_belposid"/>, <see cref="SapPurchaseOrderLineDto.U_posid"/>).
/// </summary>
public class SapPurchaseOrderDto
{
    public string CardCode { get; set; }
    /// <summary>
    /// Dates are sent as strings, so the caller formats them before building the payload.
    /// </summary>
    public string DocDate { get; set; }
    public string DocDueDate { get; set; }
    public string DocCurrency { get; set; }
    public string Comments { get; set; }
    public int? DocObjectCode { get; set; }
    public string U_beas_type { get; set; }
    public List<SapPurchaseOrderLineDto> DocumentLines { get; set; } = new List<SapPurchaseOrderLineDto>();
}

public class SapPurchaseOrderLineDto
{
    public string ItemCode { get; set; } = "";
    public string ItemDescription { get; set; }
    public decimal Quantity { get; set; }
    public decimal? UnitPrice { get; set; }
    public string Currency { get; set; }
    public string WarehouseCode { get; set; }
    public string MeasureUnit { get; set; }

    /// <summary>
    /// Defaults are sent unless overwritten: -1 here and 1 pack per line.
    /// </summary>
    public decimal U_beas_fpq { get; set; } = -1;
    public decimal U_anz_pack { get; set; } = 1;

    public string ProjectCode { get; set; }
    public string ShipDate { get; set; }

    /// <summary>
    /// These three ids tie the purchase order line back to the work order, position and operation
    /// it orders.
    /// </summary>
    public int U_belnrid { get; set; }
    public int U_belposid { get; set; }
    public int U_posid { get; set; }
}
