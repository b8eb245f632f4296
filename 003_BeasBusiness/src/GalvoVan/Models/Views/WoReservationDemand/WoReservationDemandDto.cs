/*
 * Describes one material line of a work order for reservation views. It carries the item, its
 * planned, booked, reserved, open and ordered quantities, and stock figures. It also holds the
 * owning assembly, customer, branch, planning dates and warehouse defaults. Three required ids
 * identify each line: the work order, the position and the BOM line.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Views.WoReservationDemand
{
    /// <summary>
    /// DocumentType is initialised to "wo" and is never changed inside this class.
    /// </summary>
    public class WoReservationDemandDto
    {
        // Constant identifier for work orders
        public string DocumentType { get; set; } = "wo";

        // Required for composite path (WorkOrderId, WorkOrderPositionId, BomLineId)
        public required int WorkOrderId { get; set; }
        public required int WorkOrderPositionId { get; set; }
        public required int BomLineId { get; set; }

        // Code - same as WorkOrderNumber, used for grid
        public string? WorkOrderNumber { get; set; }

        // Position
        public string? PositionText { get; set; }

        // Item information
        public string? ItemCode { get; set; }
        /// <summary>
        /// Descriptive item fields are nullable strings and may be absent when the source row lacks
        /// them.
        /// </summary>
        public string? ItemDescription { get; set; }
        public string? Version { get; set; }
        public string? UnitOfMeasure { get; set; }
        /// <summary>
        /// These batch and serial flags are kept as strings; their values are not interpreted here.
        /// </summary>
        public string? ManageBatchNumbers { get; set; }
        public string? ManageSerialNumbers { get; set; }
        /// <summary>
        /// The quantity and stock fields are non-nullable decimals, so an unset value reads as 0,
        /// the same as a real zero. Nothing in this class relates the fields to one another.
        /// </summary>
        public decimal TotalRequirement { get; set; }
        public decimal PlannedQuantity { get; set; }
        public decimal Requirement { get; set; }
        public decimal BookedQuantity { get; set; }
        public decimal ReservedQuantity { get; set; }
        public decimal OpenQuantity { get; set; }
        public decimal OpenRequestQuantity { get; set; }
        public decimal OrderedQuantity { get; set; }
        public decimal AllocationWarehouseStock { get; set; }
        public decimal ExternalWarehouseStock { get; set; }
        public decimal ReservationTotal { get; set; }
        public decimal TotalStock { get; set; }
        public decimal WarehouseStock { get; set; }
        public decimal MinimumStock { get; set; }
        public decimal OnOrder { get; set; }
        public decimal Committed { get; set; }
        public string? PurchaseUnitOfMeasure { get; set; }
        /// <summary>
        /// Pairs with PurchaseUnitOfMeasure; it defaults to 0 when not populated, and no conversion
        /// uses it here.
        /// </summary>
        public decimal PurchaseFactor { get; set; }
        public string? SupplierCode { get; set; }
        public string? DrawingNumber { get; set; }
        public string? Variant { get; set; }
        /// <summary>
        /// Nullable, unlike the decimal figures above, so a missing configuration stays null.
        /// </summary>
        public int? Configuration { get; set; }

        // Assembly item information
        public string? AssemblyItemCode { get; set; }
        public string? AssemblyDescription { get; set; }
        public string? AssemblyDrawingNumber { get; set; }
        /// <summary>
        /// Defaults to 0 when unset, like the item quantities.
        /// </summary>
        public decimal AssemblyQuantity { get; set; }

        // Customer information
        public string? CustomerCode { get; set; }
        public string? CustomerName { get; set; }

        // Branch information
        public int BranchId { get; set; }
        public string? BranchName { get; set; }

        // Planning dates
        public int LeadTime { get; set; }
        /// <summary>
        /// Both dates are nullable, so a line may carry neither date.
        /// </summary>
        public DateTime? PurchaseDeliveryDate { get; set; }
        public DateTime? RequiredDate { get; set; }

        // Warehouse information
        public string? WarehouseCode { get; set; }
        /// <summary>
        /// The default warehouse and bin sit beside WarehouseCode; this class does not choose
        /// between them.
        /// </summary>
        public string? DefaultWarehouseCode { get; set; }
        public string? DefaultBinCode { get; set; }

        // Status
        public bool IsClosed { get; set; }
    }
}
