/*
 * Request, summary and line models for the Material Requirement grid. A MaterialRequirementRequest
 * carries optional filters, flags and paging; Normalize must run before paging is used, since it
 * repairs out-of-range values and caps the page size. The summary reports counters over all
 * matching rows plus optional work order header info, and each result line is a
 * MaterialRequirementLineDto whose Status is a MaterialStatus value, while the request names a
 * status as a string.
 */
using BeasBusiness.Others.Shared;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BeasBusiness.Models.MaterialRequirement
{
    /// <summary>
    /// Filter set for the Material Requirement screen. Every restriction is optional.
    /// </summary>
    public class MaterialRequirementRequest
    {
        public string? Barcode { get; set; }
        public int? WorkOrderId { get; set; }

        /// <summary>
        /// List forms of the work order and position filters sit beside the single-value ones.
        /// </summary>
        public List<int>? WorkOrderIds { get; set; }

        public int? WorkOrderPositionId { get; set; }
        public List<int>? WorkOrderPositionIds { get; set; }
        public int? BomLineId { get; set; }
        public int? SalesOrderId { get; set; }
        public int? SalesOrderLineId { get; set; }

        /// <summary>
        /// Free-form string passed through as given.
        /// </summary>
        public string? CustomFilter { get; set; }

        /// <summary>
        /// These switches all default to false when left out of the request.
        /// </summary>
        public bool IncludeZeroQuantity { get; set; }
        public bool IncludeClosed { get; set; }
        public bool IncludeNegative { get; set; }
        public bool GroupByItem { get; set; }

        /// <summary>
        /// Both date bounds are read through FlexibleDateTimeConverter instead of the default
        /// DateTime handling.
        /// </summary>
        [JsonConverter(typeof(FlexibleDateTimeConverter))]
        public DateTime? DateFrom { get; set; }
        [JsonConverter(typeof(FlexibleDateTimeConverter))]
        public DateTime? DateTo { get; set; }

        /// <summary>A <see cref="MaterialStatus"/> name.</summary>
        public string? Status { get; set; }

        public bool OnlyShortage { get; set; }

        /// <summary>
        /// One-based page index; values below 1 are reset by Normalize.
        /// </summary>
        public int Page { get; set; } = 1;

        /// <summary>
        /// Defaults to 50 rows; Normalize keeps it between 1 and 500.
        /// </summary>
        public int PageSize { get; set; } = 50;

        /// <summary>
        /// Alias for <see cref="PageSize"/> accepting <c>"maxToShow"</c>.
        /// </summary>
        public int MaxToShow
        {
            // Setting MaxToShow overwrites PageSize, so if both are supplied the later assignment
            // wins; it has no getter and is never read back.
            set { PageSize = value; }
        }

        /// <summary>
        /// Sorting and filtering requests; Filter is kept as raw JSON.
        /// </summary>
        public List<GridSort>? Sort { get; set; }
        public JsonElement? Filter { get; set; }

        /// <summary>
        /// Clamps the paging values and applies the server-side hard limit.
        /// </summary>
        public void Normalize()
        {
            // Clamping examples: Page 0 becomes 1; PageSize 0 becomes 50, not 1; PageSize 1000
            // becomes 500.
            if (Page < 1) Page = 1;
            if (PageSize < 1) PageSize = 50;
            if (PageSize > 500) PageSize = 500;

            // Runs after clamping so the check sees the final Page and PageSize.
            GridQuery.EnsurePageFits(Page, PageSize);
        }
    }

    /// <summary>
    /// Summary counters across every work order matching the filters.
    /// </summary>
    public class MaterialRequirementSummary
    {
        /// <summary>
        /// Counts of material lines in each category; the categories are not exclusive, so the
        /// counts need not add up to TotalMaterials.
        /// </summary>
        public int TotalMaterials { get; set; }
        public int MaterialsOk { get; set; }
        public int MaterialsNotOk { get; set; }
        public int NegativeMaterials { get; set; }
        public int ClosedMaterials { get; set; }
        public int FullyReservedMaterials { get; set; }
        public int PartiallyReservedMaterials { get; set; }

        /// <summary>
        /// Optional header block, nullable.
        /// </summary>
        public WorkOrderSummaryInfo? WorkOrder { get; set; }
    }

    /// <summary>
    /// Header info of a single work order - see
    /// <see cref="MaterialRequirementSummary.WorkOrder"/>.
    /// </summary>
    public class WorkOrderSummaryInfo
    {
        /// <summary>
        /// Work order header fields; quantities and dates are nullable.
        /// </summary>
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
    /// One material line, enriched with everything the Material Requirement grid shows.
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

        public string? ItemDescription { get; set; }

        /// <summary>
        /// Defaults to an empty string, so it is never null even when no item code is set.
        /// </summary>
        public string ItemCode { get; set; } = string.Empty;

        public string? DrawingNumber { get; set; }

        public string? Version { get; set; }

        public string? ShortVariant { get; set; }

        public int? VariantRoutingIndex { get; set; }

        public string? UnitOfMeasure { get; set; }

        public bool ManagedBySerialNumber { get; set; }
        public bool ManagedByBatchNumber { get; set; }
        public string? SupplierCode { get; set; }

        /// <summary>
        /// Quantities are non-nullable decimals, so a missing value shows as 0.
        /// </summary>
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

        public string? CustomField1 { get; set; }
        public string? CustomField2 { get; set; }
        public string? CustomField3 { get; set; }
        public string? CustomField4 { get; set; }
        public string? CustomField5 { get; set; }
        public string? CustomField6 { get; set; }

        public int? ColorId { get; set; }
        public string? StatusIcon { get; set; }

        /// <summary>
        /// Enum value, whereas the request filter carries a status name as a string.
        /// </summary>
        public MaterialStatus Status { get; set; }

        public decimal CoveragePercentage { get; set; }
    }
}
