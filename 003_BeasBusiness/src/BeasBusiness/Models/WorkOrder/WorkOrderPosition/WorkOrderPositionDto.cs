/*
 * Carries the full set of work-order position fields across the API boundary. It includes a
 * DocEntry/LineNumber key checked through DataAnnotations, base-document references, item and
 * variant data, dates, quantities, planning and approval flags, costing accounts, linked
 * documents, closing data, fifteen UDF text fields, audit stamps and a block of Wo-prefixed
 * values. It holds many fields the internal position domain model lacks, such as BaseLine2,
 * Version, routing and costing values. Any mapping between the two therefore has to decide what
 * happens to those extra fields.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderPosition
{
    public class WorkOrderPositionDto
    {
        /// <summary>
        /// Validation fails for 0 and for negative numbers. A DTO whose DocEntry is left at the int
        /// default of 0 is therefore rejected by model validation, even though required only forces
        /// the property to be assigned.
        /// </summary>
        [Range(1, int.MaxValue)]    // > 0
        public required int DocEntry { get; set; }

        [Range(0, int.MaxValue)]    // >= 0
        public required int LineNumber { get; set; }

        /// <summary>
        /// The base-document fields are all nullable, so a missing base reference can be expressed
        /// as null instead of 0.
        /// </summary>
        public int? BaseEntry { get; set; }
        public int? BaseDocNum { get; set; }
        public int? BaseLine { get; set; }
        public int? BaseLine2 { get; set; }
        public string? BaseType { get; set; }
        public string? ItemCode { get; set; }
        public string? ItemName { get; set; }
        public string? Version { get; set; }
        public string? ShortVariant { get; set; }
        public string? DrawingNumber { get; set; }
        public string? StatusId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? DeliveryDate { get; set; }
        /// <summary>
        /// PrintFlag and the other non-nullable bools read as false when never assigned. In this
        /// type a false value cannot be told apart from one that was never sent.
        /// </summary>
        public bool PrintFlag { get; set; }
        public DateTime? PrintDate { get; set; }
        public decimal? QuantityPlanned { get; set; }
        public decimal? QuantityMade { get; set; }
        public decimal? QuantityOrdered { get; set; }
        public decimal? QuantityConsumption { get; set; }
        public string? UnitOfMeasure { get; set; }
        public string? WarehouseCode { get; set; }
        public string? Barcode { get; set; }
        public string? Project { get; set; }
        public int? ProjectTaskUid { get; set; }
        public string? ProjectTask { get; set; }
        public string? AdditionalText { get; set; }
        public bool Approved { get; set; }
        public bool AllowChanges { get; set; }
        public bool CapacityPlanning { get; set; }
        public bool MaterialPlanning { get; set; }
        public bool StartBooking { get; set; }
        public bool StartTimeRequest { get; set; }
        public string? BatchId { get; set; }
        public int? SortOrder { get; set; }
        public int? ParentLineNumber { get; set; }
        public int? Stage { get; set; }
        public string? RawMaterialId { get; set; }
        public string? MatchCode { get; set; }
        public string? RevisionLevel { get; set; }
        public string? RoutingId { get; set; }
        public string? StlItemCode { get; set; }
        public string? Configuration { get; set; }
        public int? VariantRoutingIndex { get; set; }
        public DateTime? StartStructureDate { get; set; }
        public DateTime? StartDatePlanned { get; set; }
        public DateTime? LastMessage { get; set; }
        public decimal? Complete { get; set; }
        public string? Din { get; set; }
        public string? GroupCode { get; set; }
        public int? BranchId { get; set; }
        public int? SalesOrderLine { get; set; }
        public string? StockUnitOfMeasure { get; set; }
        public decimal? QuantityWaste { get; set; }
        public decimal? UnitConversionFactor { get; set; }
        public decimal? ManualFinishedQty { get; set; }
        public string? QcInspectionPlanId { get; set; }
        public string? SchemaId { get; set; }
        public decimal? SalesPrice { get; set; }
        public string? AccountWip { get; set; }
        public string? AccountVariance { get; set; }
        public int? StandardCostId { get; set; }
        public bool AlwaysBreakdownSubassemblies { get; set; }
        public int? PrecalculationId { get; set; }
        /// <summary>
        /// Document data comes in two forms: a plain string and a nullable list of entry DTOs. The
        /// list stays null unless assigned, so callers must null-check it before iterating.
        /// </summary>
        public string? Documents { get; set; }
        public List<WorkOrderPositionDocumentEntryDto>? DocumentEntries { get; set; }
        public bool Closed { get; set; }
        public DateTime? ClosedDate { get; set; }
        public string? ClosedUser { get; set; }
        public string? UDF1 { get; set; }
        public string? UDF2 { get; set; }
        public string? UDF3 { get; set; }
        public string? UDF4 { get; set; }
        public string? UDF5 { get; set; }
        public string? UDF6 { get; set; }
        public string? UDF7 { get; set; }
        public string? UDF8 { get; set; }
        public string? UDF9 { get; set; }
        public string? UDF10 { get; set; }
        public string? UDF11 { get; set; }
        public string? UDF12 { get; set; }
        public string? UDF13 { get; set; }
        public string? UDF14 { get; set; }
        public string? UDF15 { get; set; }
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
        /// <summary>
        /// The Wo-prefixed properties are independent of the similarly named position properties
        /// above (DeliveryDate, StartDate, Closed, Project, StatusId, PrintFlag). Nothing in this
        /// type links one set to the other.
        /// </summary>
        public DateTime? WoDeliveryDate { get; set; }
        public DateTime? WoOrderDate { get; set; }
        public DateTime? WoStartDate { get; set; }
        public DateTime? WoEndDate { get; set; }
        public bool WoClosed { get; set; }
        public bool WoLocked { get; set; }
        public string? WoSalesOrder { get; set; }
        public string? WoCustomerId { get; set; }
        public string? WoCustomerName { get; set; }
        public string? WoType { get; set; }
        public string? WoAdditionalText { get; set; }
        public string? WoProject { get; set; }
        public string? WoStatusId { get; set; }
        public bool WoPrintFlag { get; set; }
        public bool WoCollectiveOrder { get; set; }
        public bool WoApsPlanned { get; set; }
    }
}
