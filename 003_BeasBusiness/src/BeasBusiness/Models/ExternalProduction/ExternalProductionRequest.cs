/*
 * Carries the input and output shapes for listing work-order operations with their supplier
 * service lines, and for placing purchase orders against them. A list call takes an
 * ExternalProductionRequest, whose Normalize settles the paging values. It answers with an
 * ExternalProductionResult that holds one page of ExternalProductionLineDto rows, the total count
 * and summary counts by ordering state. An order call takes an ExternalProductionOrderRequest and
 * answers with an ExternalProductionOrderResultDto. SapPurchaseOrderDto and its lines give the
 * purchase order document shape, whose U_ fields tie each line to a work order.
 */
using BeasBusiness.Others.Shared;

using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace BeasBusiness.Models.ExternalProduction
{
    public class ExternalProductionRequest
    {
        public int? WorkOrderId { get; set; }
        public List<int>? WorkOrderIds { get; set; }
        public int? WorkOrderPositionId { get; set; }
        public int? OperationId { get; set; }
        public string? SupplierCode { get; set; }

        // When true, only operations with at least one ordering problem are returned.
        public bool OnlyShortage { get; set; }

        /// <summary>
        /// An empty request starts at page 1 with 50 rows per page.
        /// </summary>
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 50;

        // legacy alias for PageSize
        public int MaxToShow { set => PageSize = value; }

        public List<GridSort>? Sort { get; set; }

        // Fills in the defaults for missing/invalid paging values and enforces the caps.
        public void Normalize()
        {
            // A zero or negative Page becomes 1, for example Page = -3 becomes 1.
            if (Page < 1) Page = 1;
            // A non-positive PageSize falls back to the default 50, not to 1, and anything above
            // 500 is capped: 0 gives 50 and 800 gives 500. A MaxToShow of 800 ends the same way,
            // since it only writes PageSize.
            if (PageSize < 1) PageSize = 50;
            if (PageSize > 500) PageSize = 500;

            // Runs after the clamping, so it receives the final Page and a PageSize of at most
            // 500.
            GridQuery.EnsurePageFits(Page, PageSize);
        }
    }

    public class ExternalProductionResult
    {
        /// <summary>
        /// Results and Summary start as empty objects, so a result with no rows still holds both
        /// instead of null.
        /// </summary>
        public List<ExternalProductionLineDto> Results { get; set; } = new();
        public ExternalProductionSummary Summary { get; set; } = new();
        public int TotalCount { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
    }

    public class ExternalProductionSummary
    {
        public int TotalOperations { get; set; }
        public int NotOrdered { get; set; }
        public int PartiallyOrdered { get; set; }
        public int FullyOrdered { get; set; }
        public int NotOrderable { get; set; }
    }

    public class ExternalProductionLineDto
    {
        // Production order (header)
        public int WorkOrderId { get; set; }

        // Production order position
        public int WorkOrderPositionId { get; set; }

        // Operation
        public int OperationId { get; set; }
        public int? SortId { get; set; }
        public string? SalesOrder { get; set; }
        public string? ProducedItemCode { get; set; }
        public string? ProducedItemDescription { get; set; }
        public string? ProjectCode { get; set; }
        public int? BranchId { get; set; }
        public string? ResourceId { get; set; }
        public string? OperationType { get; set; }
        public string? Description { get; set; }
        public string? LongDescription { get; set; }
        public string? QualityControlId { get; set; }
        public bool HasAssignedMaterial { get; set; }

        // Service line
        public string? SupplierCode { get; set; }
        public string? SupplierName { get; set; }
        public string? PurchaseItemCode { get; set; }
        public string? PurchaseItemName { get; set; }
        public decimal PlannedQuantity { get; set; }
        public decimal OrderedQuantity { get; set; }
        public decimal OpenQuantity { get; set; }
        public string? Unit { get; set; }
        public decimal UnitFactor { get; set; }
        public decimal Price { get; set; }
        public decimal PricePer { get; set; }
        public string? Currency { get; set; }
        public decimal MinimumPrice { get; set; }
        public decimal ShippingPrice { get; set; }
        public int ShippingPricePer { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public string? WarehouseCode { get; set; }

        public string? BlockedReasonKey { get; set; }

        public bool IsFullyOrdered { get; set; }
    }

    public class ExternalProductionOrderRequest
    {
        /// <summary>
        /// A plain decimal, so an omitted Quantity deserializes to 0 rather than null.
        /// </summary>
        public decimal Quantity { get; set; }
        public string? SupplierCode { get; set; }

        // Optional item override / defaults
        public string? PurchaseItemCode { get; set; }
        public string? Description { get; set; }
        public string? Unit { get; set; }
        /// <summary>
        /// UnitFactor and Price are nullable, so a missing value can be told apart from an explicit
        /// zero.
        /// </summary>
        public decimal? UnitFactor { get; set; }
        public decimal? Price { get; set; }
        public string? Currency { get; set; }
        public string? WarehouseCode { get; set; }
        public string? ProjectCode { get; set; }

        /// <summary>
        /// Both dates are read and written through FlexibleDateTimeConverter instead of the default
        /// DateTime JSON handling.
        /// </summary>
        [JsonConverter(typeof(FlexibleDateTimeConverter))]
        public DateTime? DeliveryDate { get; set; }
        [JsonConverter(typeof(FlexibleDateTimeConverter))]
        public DateTime? DocumentDate { get; set; }

        public bool AsDraft { get; set; }
    }

    public class ExternalProductionOrderResultDto
    {
        public bool Ordered { get; set; }
        public string? ReasonKey { get; set; }
        public string? ReasonDetail { get; set; }

        public int? DocumentEntry { get; set; }
        public int? DocumentNumber { get; set; }
        public bool IsDraft { get; set; }
        public decimal Quantity { get; set; }
        public string? SupplierCode { get; set; }
        public decimal OrderedQuantity { get; set; }
        public decimal OpenQuantity { get; set; }
    }

    public class SapPurchaseOrderDto
    {
        public string CardCode { get; set; }
        /// <summary>
        /// DocDate, DocDueDate and the line ShipDate are strings, so whoever fills this object
        /// formats the date text, not the serializer.
        /// </summary>
        public string? DocDate { get; set; }
        public string? DocDueDate { get; set; }
        public string? DocCurrency { get; set; }
        public string? Comments { get; set; }
        public int? DocObjectCode { get; set; }
        public string? U_beas_type { get; set; }
        public List<SapPurchaseOrderLineDto> DocumentLines { get; set; } = new();
    }

    public class SapPurchaseOrderLineDto : Models.InventoryTransaction.ISapWorkOrderLink
    {
        /// <summary>
        /// Starts as an empty string, so ItemCode is not null unless null is assigned to it.
        /// </summary>
        public string ItemCode { get; set; } = "";
        public string? ItemDescription { get; set; }
        public decimal Quantity { get; set; }
        public decimal? UnitPrice { get; set; }
        public string? Currency { get; set; }
        public string? WarehouseCode { get; set; }
        public string? MeasureUnit { get; set; }
        public string? ProjectCode { get; set; }
        public string? ShipDate { get; set; }
        /// <summary>
        /// Defaults to -1 rather than 0, so a line where it was never set differs from one set to
        /// zero.
        /// </summary>
        public decimal U_beas_fpq { get; set; } = -1;
        /// <summary>
        /// U_belnrid, U_belposid and U_posid are the column names that GoodsIssueLineDB maps to
        /// WoId, WoPosId and WoOperationId. The U_beas_ fields below form a parallel set under
        /// prefixed names.
        /// </summary>
        public int? U_belnrid { get; set; }
        public int? U_belposid { get; set; }
        public int? U_posid { get; set; }
        public int? U_beas_belnrid { get; set; }
        public int? U_beas_belposid { get; set; }
        public int? U_beas_posid { get; set; }
        public decimal? U_anz_pack { get; set; }
        public decimal? U_beas_anz_pack { get; set; }
    }
}
