using System;

namespace BeasBusiness.Models.Views.ActiveWorkOrderTime
{
    /// <summary>
    /// DTO for the view V_BEAS_ACTIVE_WORK_ORDER_TIMES
    /// Represents an active work order time entry
    /// </summary>
    public class ActiveWorkOrderTimeDto
    {
        /// <summary>
        /// ID of the booking (BookingId)
        /// </summary>
        public required double BookingId { get; set; }

        /// <summary>
        /// System ID of the personnel (PersonnelId)
        /// </summary>
        public string? PersonnelId { get; set; }

        /// <summary>
        /// First name of the personnel (OHEM.firstName)
        /// </summary>
        public string? PersonnelName1 { get; set; }

        /// <summary>
        /// Middle name of the personnel (OHEM.middleName)
        /// </summary>
        public string? PersonnelName2 { get; set; }

        /// <summary>
        /// Last name of the personnel (OHEM.lastName)
        /// </summary>
        public string? PersonnelName3 { get; set; }

        /// <summary>
        /// Display name of the personnel, e.g. for a graphical display or UICombobox
        /// </summary>
        public string? PersonnelDisplayName { get; set; }

        /// <summary>
        /// Remark of the time booking
        /// </summary>
        public string? Remark { get; set; }

        /// <summary>
        /// Document number of the work order
        /// </summary>
        public int? DocEntry { get; set; }

        /// <summary>
        /// Line number of the work order (LineId)
        /// </summary>
        public int? LineNumber { get; set; }

        /// <summary>
        /// Position ID of the time booking, 0 for entire work orders
        /// </summary>
        public int? PosId { get; set; }

        /// <summary>
        /// Resource ID
        /// </summary>
        public string? ResourceId { get; set; }

        /// <summary>
        /// Name of the resource
        /// </summary>
        public string? ResourceDescription { get; set; }

        /// <summary>
        /// Name of the operating company or working time type
        /// </summary>
        public string? OperationDescription { get; set; }

        /// <summary>
        /// Background color ID of the operating company
        /// </summary>
        public int? OperationColorId { get; set; }

        /// <summary>
        /// Graphics ID of the operating company
        /// </summary>
        public string? OperationBitmapName { get; set; }

        /// <summary>
        /// Position number of the work order position
        /// </summary>
        public string? OperationPositionText { get; set; }

        /// <summary>
        /// Whether the bookings were changed by the ERP
        /// </summary>
        public bool Mde { get; set; }

        /// <summary>
        /// Date the time booking was created
        /// </summary>
        public DateTime? CreatedTimestamp { get; set; }

        /// <summary>
        /// User who created the time booking
        /// </summary>
        public string? CreatedUser { get; set; }

        /// <summary>
        /// Date of the last change to the time booking
        /// </summary>
        public DateTime? ModifiedTimestamp { get; set; }

        /// <summary>
        /// User who last changed the time booking
        /// </summary>
        public string? ModifiedUser { get; set; }

        /// <summary>
        /// Time type ID
        /// </summary>
        public string? TimeTypeId { get; set; }

        /// <summary>
        /// Batch number
        /// </summary>
        public string? BatchNumber { get; set; }

        /// <summary>
        /// Token of the work order
        /// </summary>
        public string? Barcode { get; set; }

        /// <summary>
        /// Type of the time booking
        /// </summary>
        public string? Type { get; set; }

        /// <summary>
        /// Item code from VERSIONS_ITEM
        /// </summary>
        public string? ItemCode { get; set; }

        /// <summary>
        /// Item description
        /// </summary>
        public string? ItemName { get; set; }

        /// <summary>
        /// Work order type
        /// </summary>
        public string? WorkOrderType { get; set; }

        /// <summary>
        /// Sales order
        /// </summary>
        public string? SalesOrder { get; set; }

        /// <summary>
        /// Target date/start date
        /// </summary>
        public DateTime? OrderDate { get; set; }

        /// <summary>
        /// Target date
        /// </summary>
        public DateTime? DeliveryDate { get; set; }

        /// <summary>
        /// From CRM card
        /// </summary>
        public string? CustomerName { get; set; }

        /// <summary>
        /// Consumed quantity
        /// </summary>
        public decimal? QuantityConsumption { get; set; }

        /// <summary>
        /// Unit of Measure
        /// </summary>
        public string? UnitOfMeasure { get; set; }

        /// <summary>
        /// Additional background information to the time booking
        /// </summary>
        public string? AdditionalText { get; set; }

        /// <summary>
        /// From VERSIONS_ITEM
        /// </summary>
        public string? DrawingNumber { get; set; }

        /// <summary>
        /// From VERSIONS_ITEM
        /// </summary>
        public string? Version { get; set; }

        /// <summary>
        /// From VERSIONS_ITEM
        /// </summary>
        public string? Project { get; set; }

        /// <summary>
        /// From VERSIONS_ITEM
        /// </summary>
        public string? ShortVariant { get; set; }

        /// <summary>
        /// Index of repeated routing
        /// </summary>
        public int? VariantRoutingIndex { get; set; }

        /// <summary>
        /// Quantity good RM
        /// </summary>
        public decimal? QuantityGoodRm { get; set; }

        /// <summary>
        /// Quantity bad RM
        /// </summary>
        public decimal? QuantityBadRm { get; set; }

        /// <summary>
        /// Unit of batch number
        /// </summary>
        public string? Unit { get; set; }

        /// <summary>
        /// WkzPosId
        /// </summary>
        public int? WkzPosId { get; set; }

        /// <summary>
        /// Tool position ID
        /// </summary>
        public int? Pos2Id { get; set; }

        /// <summary>
        /// Branch ID
        /// </summary>
        public int? BranchId { get; set; }

        /// <summary>
        /// Name of the branch
        /// </summary>
        public string? BranchName { get; set; }

        /// <summary>
        /// E.g. 00042 for material changeover, 0420 for tool changeover, etc.
        /// </summary>
        public string? Din { get; set; }

        /// <summary>
        /// The last three fields carry no description and are passed through as they come.
        /// </summary>
        public string? RawMaterialId { get; set; }

        public string? MatchCode { get; set; }

        public string? GroupCode { get; set; }
    }
}
