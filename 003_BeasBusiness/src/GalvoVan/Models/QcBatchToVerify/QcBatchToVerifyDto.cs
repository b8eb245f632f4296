namespace BeasBusiness.Models.QcBatchToVerify
{
    /// <summary>
    /// One batch needing quality control, as produced by the QC-order generation.
    /// </summary>
    public class QcBatchToVerifyDto
    {
        /// <summary>0 for a generated order row; 1 for a preview row (no order yet).</summary>
        public int QcOrderGeneration { get; set; }
        /// <summary>
        /// Key strings default to the empty string rather than null, so a row without a value reads
        /// as "" and never as null.
        /// </summary>
        public string ItemCode { get; set; } = string.Empty;
        public string DistNumber { get; set; } = string.Empty;
        public string? ItemName { get; set; }
        public string? InventoryUoM { get; set; }
        public string? DrawingNumber { get; set; }
        public string WhsCode { get; set; } = string.Empty;
        public int AbsEntry { get; set; }
        public string? MnfSerial { get; set; }
        public string? LotNumber { get; set; }
        public DateTime? ExpDate { get; set; }
        public DateTime? MnfDate { get; set; }
        public DateTime? InDate { get; set; }
        public string? Location { get; set; }
        public string? Notes { get; set; }
        /// <summary>
        /// Nullable, so a batch without a reported quantity stays distinguishable from a quantity
        /// of zero.
        /// </summary>
        public decimal? Quantity { get; set; }

        /// <summary>
        /// DocEntry of the quality control order.
        /// </summary>
        public int? QcOrderDocEntry { get; set; }
        /// <summary>
        /// Document number of the quality control order.
        /// </summary>
        public int? QcDocumentNumber { get; set; }
        /// <summary>
        /// These order fields are nullable and can be empty for rows without a linked order
        /// (QcOrderExists 0) or for preview rows (QcOrderGeneration 1).
        /// </summary>
        public string? InspectionOrder { get; set; }
        public string? QcChargeId { get; set; }
        public string? QcNodeId { get; set; }
        /// <summary>Order description.</summary>
        public string? QcInfo { get; set; }
        public string? QcDescription { get; set; }
        public string? QcDrawingNumber { get; set; }
        public string? PrintFlag { get; set; }
        /// <summary>Order UDF1.</summary>
        public string? UDF1 { get; set; }
        /// <summary>Order UDF2.</summary>
        public string? UDF2 { get; set; }
        /// <summary>Order UDF3.</summary>
        public string? UDF3 { get; set; }
        /// <summary>Order UDF4.</summary>
        public string? UDF4 { get; set; }
        /// <summary>
        /// Nullable decimal; null means no factor was delivered, which differs from a factor of 0.
        /// </summary>
        public decimal? CorrectionFactor { get; set; }
        /// <summary>1 when a quality control order is linked, 0 otherwise.</summary>
        public int QcOrderExists { get; set; }
        /// <summary>
        /// A non-nullable int, so an absent plan value reads as 0.
        /// </summary>
        public int QcPlan { get; set; }
        /// <summary>
        /// Verification result flag of the batch.
        /// </summary>
        public int Ok { get; set; }

        /// <summary>
        /// The order's batch charge id.
        /// </summary>
        public string QcOrderKey { get; set; } = string.Empty;
        /// <summary>
        /// The order's inspection node id.
        /// </summary>
        public string QcOrderNodeId { get; set; } = string.Empty;
    }
}
