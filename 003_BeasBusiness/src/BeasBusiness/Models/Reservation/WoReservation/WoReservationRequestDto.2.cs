using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Reservation.WoReservation
{
    /// <summary>
    /// Request DTO for reserving a stock unit against a produced work-order position.
    /// One row per reservation — the caller is expected to send one POST per reserved batch/quantity.
    /// </summary>
    public class WoReservationRequestDto
    {
        /// <summary>
        /// Work order document entry (BEAS_AFPOS.DOCENTRY).
        /// </summary>
        [Range(1, int.MaxValue)]
        public required int WorkOrderId { get; set; }

        /// <summary>
        /// Work order position id (BEAS_AFPOS.DOCPOSID).
        /// </summary>
        [Range(0, int.MaxValue)]
        public required int WorkOrderPositionId { get; set; }

        /// <summary>
        /// BOM line id, "0" if currently not known.
        /// </summary>
        [Range(0, int.MaxValue)]
        public required int BomLineId { get; set; }

        /// <summary>
        /// Item code of the component being reserved.
        /// </summary>
        [Required]
        [StringLength(50)]
        public required string ItemCode { get; set; }

        /// <summary>
        /// Warehouse code to reserve from.
        /// </summary>
        [Required]
        [StringLength(20)]
        public required string WarehouseCode { get; set; }

        /// <summary>
        /// Quantity to reserve. Must be greater than 0.
        /// </summary>
        [Range(typeof(decimal), "0.000001", "79228162514264337593543950335")]
        public required decimal Quantity { get; set; }

        /// <summary>
        /// Batch number (OBTN.BTN) when item is batch managed.
        /// </summary>
        [StringLength(40)]
        public string? DistNumber { get; set; }

        /// <summary>
        /// Serial system number (OSRI.SYSNUMBER) when item is serial managed.
        /// </summary>
        public int? SysNumber { get; set; }

        /// <summary>
        /// Bin code where stock is kept (OBIN.BINCODE), defaults to "*" server-side.
        /// </summary>
        [StringLength(228)]
        public string? BinCode { get; set; }

        /// <summary>
        /// RFID of the reserved handling unit (UDF2).
        /// </summary>
        [StringLength(40)]
        public string? Rfid { get; set; }

        /// <summary>
        /// Application version that wrote the booking (UDF4).
        /// </summary>
        [StringLength(20)]
        public string? Version { get; set; }

        /// <summary>
        /// Optional production doc entry reference (UDF1).
        /// </summary>
        public int? DocEntry { get; set; }
    }
}
