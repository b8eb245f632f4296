/*
 * Holds one BOM component line of a work order position for reservation demand as a plain property
 * bag with no behavior. It carries the work order keys, item and unit data, requirement, order and
 * stock quantities, purchasing, parent assembly, customer, branch, planning dates, warehouse
 * defaults and a closed flag. DocumentType starts as "wo" unless a caller overwrites it, and it
 * may also be set to null.
 */
namespace BeasBusiness.Models.Views.WoReservationDemand;

public class WoReservationDemandDto
{
    // Work order context
    public required int WorkOrderId { get; set; }
    /// <summary>
    /// Together with WorkOrderId these keys are declared required, so any object initializer that
    /// omits one of them fails to compile.
    /// </summary>
    public required int WorkOrderPositionId { get; set; }
    public required int BomLineId { get; set; }
    public string? WorkOrderNumber { get; set; }
    public string? PositionText { get; set; }

    // Item / BOM Identification
    public string? ItemCode { get; set; }
    public string? ItemDescription { get; set; }
    public string? Version { get; set; }
    public string? UnitOfMeasure { get; set; }
    /// <summary>
    /// These flags are strings, not booleans, so they hold whatever text the source supplies.
    /// </summary>
    public string? ManageBatchNumbers { get; set; }
    public string? ManageSerialNumbers { get; set; }

    // BOM Requirements
    public decimal TotalRequirement { get; set; }
    /// <summary>
    /// The quantity and stock fields are non-nullable decimals, so an unset value reads as 0 and
    /// cannot be told apart from a real zero.
    /// </summary>
    public decimal PlannedQuantity { get; set; }
    public decimal Requirement { get; set; }

    // Order Quantities
    public decimal BookedQuantity { get; set; }
    public decimal ReservedQuantity { get; set; }
    public decimal OpenQuantity { get; set; }
    public decimal OpenRequestQuantity { get; set; }
    public decimal OrderedQuantity { get; set; }

    // Stock Information
    public decimal AllocationWarehouseStock { get; set; }
    public decimal ExternalWarehouseStock { get; set; }
    public decimal ReservationTotal { get; set; }
    public decimal TotalStock { get; set; }

    // Warehouse / Bin
    public decimal WarehouseStock { get; set; }
    public decimal MinimumStock { get; set; }
    public decimal OnOrder { get; set; }
    public decimal Committed { get; set; }

    // Purchasing
    public string? PurchaseUnitOfMeasure { get; set; }
    public decimal PurchaseFactor { get; set; }
    public string? SupplierCode { get; set; }

    // Product Structure
    public string? DocumentType { get; set; } = "wo"; // Fixed value: WorkOrder
    public string? DrawingNumber { get; set; }
    public string? Variant { get; set; }

    // Configuration
    public int? Configuration { get; set; }

    // Assembly / Parent Item Information
    public string? AssemblyItemCode { get; set; }
    public string? AssemblyDescription { get; set; }
    public string? AssemblyDrawingNumber { get; set; }
    public decimal AssemblyQuantity { get; set; }
    public string? AssemblyUom { get; set; }

    // Customer
    public string? CustomerCode { get; set; }
    public string? CustomerName { get; set; }

    // Branch
    public int BranchId { get; set; }
    public string? BranchName { get; set; }

    // Planning Data
    public int LeadTime { get; set; }
    /// <summary>
    /// A null date here means that no date is set, unlike the quantities, which fall back to zero.
    /// </summary>
    public DateTime? PurchaseDeliveryDate { get; set; }
    public DateTime? RequiredDate { get; set; }

    // BOM Warehouse context (source for API layer resolution)
    public string? WarehouseCode { get; set; }
    public string? DefaultWarehouseCode { get; set; }
    public string? DefaultBinCode { get; set; }

    // Filter Flags
    public bool IsClosed { get; set; }
}
