/*
 * Describes the request, summary, line and paged-result shapes used to query and return material
 * requirements. A MaterialRequirementRequest is read from JSON with optional filters and paging.
 * It should go through Normalize before its Page and PageSize are used. The answer is a
 * MaterialRequirementResult holding one summary, one page of MaterialRequirementLineDto rows, and
 * the counts needed to tell whether more pages remain.
 */
using BeasBusiness.Others.Shared;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BeasBusiness.Models.MaterialRequirement;

/// <summary>
/// Every filter is nullable or is a flag that defaults to false, so an empty JSON body yields no
/// filters, page 1 and 50 rows per page.
/// </summary>
public class MaterialRequirementRequest
{
    public string? Barcode { get; set; }
    public int? WorkOrderId { get; set; }
    public List<int>? WorkOrderIds { get; set; }
    public int? WorkOrderPositionId { get; set; }
    public List<int>? WorkOrderPositionIds { get; set; }
    public int? BomLineId { get; set; }
    public int? SalesOrderId { get; set; }
    public int? SalesOrderLineId { get; set; }
    public string? CustomFilter { get; set; }
    public bool IncludeZeroQuantity { get; set; }
    public bool IncludeClosed { get; set; }
    public bool IncludeNegative { get; set; }
    public bool GroupByItem { get; set; }
    /// <summary>
    /// DateFrom and DateTo are read through FlexibleDateTimeConverter instead of the serializer's
    /// default date handling.
    /// </summary>
    [JsonConverter(typeof(FlexibleDateTimeConverter))]
    public DateTime? DateFrom { get; set; }
    [JsonConverter(typeof(FlexibleDateTimeConverter))]
    public DateTime? DateTo { get; set; }
    public string? Status { get; set; }
    public bool OnlyShortage { get; set; }
    public int Page { get; set; } = 1;
    public int PageSize { get; set; } = 50;
    /// <summary>
    /// Write-only alias for PageSize with no getter, so it is never written out. When a payload
    /// carries both names, whichever is read last overwrites the other.
    /// </summary>
    public int MaxToShow { set { PageSize = value; } }
    public List<GridSort>? Sort { get; set; }
    /// <summary>
    /// Kept as an unparsed JSON element, so its shape is left to whatever code reads it.
    /// </summary>
    public JsonElement? Filter { get; set; }

    /// <summary>
    /// Clamps paging in place. For example, Page -3 becomes 1, PageSize 0 becomes the default 50
    /// rather than 1, PageSize 1000 becomes 500, and PageSize 120 is kept. Values set through
    /// MaxToShow are clamped the same way, because they land in PageSize.
    /// </summary>
    public void Normalize()
    {
        if (Page < 1) Page = 1;
        if (PageSize < 1) PageSize = 50;
        if (PageSize > 500) PageSize = 500;
    }
}

/// <summary>
/// Aggregate counters returned once per result beside the page of lines; WorkOrder stays null
/// unless something assigns it.
/// </summary>
public class MaterialRequirementSummary
{
    public int TotalMaterials { get; set; }
    public int MaterialsOk { get; set; }
    public int MaterialsNotOk { get; set; }
    public int NegativeMaterials { get; set; }
    public int ClosedMaterials { get; set; }
    public int FullyReservedMaterials { get; set; }
    public int PartiallyReservedMaterials { get; set; }
    public WorkOrderSummaryInfo? WorkOrder { get; set; }
}

public class WorkOrderSummaryInfo
{
    public int DocEntry { get; set; }
    public string? DocNumber { get; set; }
    public string? CustomerCode { get; set; }
    public string? CustomerName { get; set; }
    public string? ItemCode { get; set; }
    public string? ItemName { get; set; }
    public decimal? PlannedQuantity { get; set; }
    public decimal? ProducedQuantity { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? DeliveryDate { get; set; }
    public bool IsClosed { get; set; }
    public bool IsLocked { get; set; }
}

/// <summary>
/// One material row in the result. The quantity and stock fields are non-nullable decimals, so an
/// unset value reads as 0. The dimension, assembly quantity and conversion factor fields stay null
/// when absent.
/// </summary>
public class MaterialRequirementLineDto
{
    public int WorkOrderId { get; set; }
    public int WorkOrderPositionId { get; set; }
    public int BomLineId { get; set; }
    public int DisplayLineNumber { get; set; }
    public string? PositionText { get; set; }
    public string? Barcode { get; set; }
    public string? WorkOrderNumber { get; set; }
    public string? CustomerCode { get; set; }
    public string? CustomerName { get; set; }
    public string? ProjectCode { get; set; }
    public int? BranchId { get; set; }
    public string? BranchName { get; set; }
    /// <summary>
    /// Defaults to an empty string, so the item code is never null even when nothing sets it.
    /// </summary>
    public string ItemCode { get; set; } = string.Empty;
    public string? ItemDescription { get; set; }
    public string? DrawingNumber { get; set; }
    public string? Version { get; set; }
    /// <summary>
    /// Short textual code of the matched by-category variant position (e.g. "499") — every position whose
    /// variant differs from its specified variant (and is not a suitable alternative). Null when the
    /// position matches its specified variant.
    /// </summary>
    public string? ShortVariant { get; set; }
    /// <summary>The matched by-category variant position's RoutingNumber (identification only; never shown raw).</summary>
    public int? VariantRoutingIndex { get; set; }
    public string? UnitOfMeasure { get; set; }
    public bool ManagedBySerialNumber { get; set; }
    public bool ManagedByBatchNumber { get; set; }
    public string? SupplierCode { get; set; }
    public decimal RequiredQuantity { get; set; }
    public decimal PlannedQuantity { get; set; }
    public decimal BookedQuantity { get; set; }
    public decimal ReservedQuantity { get; set; }
    public decimal OpenQuantity { get; set; }
    public decimal TransferredQuantity { get; set; }
    public decimal TransferRequestQuantity { get; set; }
    public decimal OrderedQuantity { get; set; }
    public decimal RequestedQuantity { get; set; }
    public string? WarehouseCode { get; set; }
    public string? BinCode { get; set; }
    public decimal StockInDefaultWarehouse { get; set; }
    public decimal TotalAvailableStock { get; set; }
    public decimal StagingAreaStock { get; set; }
    public decimal TotalReservations { get; set; }
    public decimal OnOrderQuantity { get; set; }
    public decimal CommittedQuantity { get; set; }
    public int? LeadTimeDays { get; set; }
    public DateTime? PurchaseDeliveryDate { get; set; }
    public string? AssemblyItemCode { get; set; }
    public string? AssemblyItemName { get; set; }
    public string? AssemblyDrawingNumber { get; set; }
    public decimal? AssemblyQuantity { get; set; }
    public bool AssemblyManagedBySerialNumber { get; set; }
    public bool AssemblyManagedByBatchNumber { get; set; }
    public int? OperationId { get; set; }
    public string? OperationDescription { get; set; }
    public DateTime? OperationStartDate { get; set; }
    public DateTime? RequiredDate { get; set; }
    public DateTime? FirstOperationDate { get; set; }
    public DateTime? LastOperationDate { get; set; }
    public decimal? Dimension1 { get; set; }
    public decimal? Dimension2 { get; set; }
    public decimal? Dimension3 { get; set; }
    public string? PurchaseUnitOfMeasure { get; set; }
    public decimal? PurchaseConversionFactor { get; set; }
    public bool IsClosed { get; set; }
    public bool IsNegative { get; set; }
    public bool IsBookingAllowed { get; set; }
    public int? ColorId { get; set; }
    public string? StatusIcon { get; set; }
    public MaterialStatus Status { get; set; }
    /// <summary>
    /// A plain decimal with no range enforced here; whatever fills it decides its scale.
    /// </summary>
    public decimal CoveragePercentage { get; set; }
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }
    public string? CustomField5 { get; set; }
    public string? CustomField6 { get; set; }
}

/// <summary>
/// Summary and Results start as empty instances, so callers can fill them without null checks.
/// </summary>
public class MaterialRequirementResult
{
    public MaterialRequirementSummary Summary { get; set; } = new();
    public List<MaterialRequirementLineDto> Results { get; set; } = new();
    public int TotalCount { get; set; }
    public int Page { get; set; }
    public int PageSize { get; set; }
    /// <summary>
    /// True when the rows up to this page reach TotalCount. For example, Page 3, PageSize 50 and
    /// TotalCount 120 give 150 &gt;= 120, which is true, while Page 2 gives 100 &lt; 120, which is
    /// false. TotalCount 0 gives true on any page.
    /// </summary>
    public bool IsLastPage => Page * PageSize >= TotalCount;
}
