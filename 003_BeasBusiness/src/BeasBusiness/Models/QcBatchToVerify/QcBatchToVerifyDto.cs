/*
 * Carries one row for batch verification in a single flat object with no mapping attributes. It
 * gathers item data, batch attributes, warehouse and location, user-entered notes and quantity,
 * quality-order fields and status counters.
 */
namespace BeasBusiness.Models.QcBatchToVerify
{
    /// <summary>
    /// ItemCode, DistNumber and WhsCode default to empty strings, so unlike the nullable fields a
    /// fresh instance never holds null there.
    /// </summary>
    public class QcBatchToVerifyDto
    {
        // From BEAS_MULTIFUNKTION
        public string ItemCode { get; set; } = string.Empty;
        public string? ItemName { get; set; }
        public string? InventoryUoM { get; set; }
        public string? DrawingNumber { get; set; }

        // From OBTN
        public string DistNumber { get; set; } = string.Empty;
        public string? MnfSerial { get; set; }
        public string? LotNumber { get; set; }
        public DateTime? ExpDate { get; set; }
        public DateTime? MnfDate { get; set; }
        public DateTime? InDate { get; set; }

        // From OBBQ
        public string WhsCode { get; set; } = string.Empty;
        public string? Location { get; set; }

        // From user input
        public string? Notes { get; set; }
        /// <summary>
        /// Quantity is nullable, so a quantity that has not been entered stays null rather than
        /// zero.
        /// </summary>
        public decimal? Quantity { get; set; }

        // From BEAS_QSWE
        public int? QcOrderDocEntry { get; set; }
        public int? QcDocumentNumber { get; set; }
        public string? InspectionOrder { get; set; }    // InspectionOrderId from QSWE
        public string? QcChargeId { get; set; }
        public string? QcNodeId { get; set; }
        public string? QcInfo { get; set; }
        public string? QcDescription { get; set; }
        public string? QcDrawingNumber { get; set; }
        public string? PrintFlag { get; set; }
        public decimal? CorrectionFactor { get; set; }
        public string? UDF1 { get; set; }
        public string? UDF2 { get; set; }
        public string? UDF3 { get; set; }
        public string? UDF4 { get; set; }

        // Status counters
        public bool QcOrderExists { get; set; }
        /// <summary>
        /// QcPlan and Ok are plain ints that default to 0, so an unset counter reads as zero.
        /// </summary>
        public int QcPlan { get; set; }
        public int Ok { get; set; }
    }
}
