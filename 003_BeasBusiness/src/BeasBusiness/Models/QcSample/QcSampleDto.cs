namespace BeasBusiness.Models.QcSample
{
    /// <summary>
    /// Data transfer object for quality control batch tracking.
    /// Used for API communication between frontend and backend.
    /// </summary>
    public class QcSampleDto
    {
        /// <summary>
        /// Unique QC document number for batch tracking.
        /// </summary>
        public int DocumentNumber { get; set; }

        /// <summary>
        /// Item code reference from item master data.
        /// </summary>
        public string? ItemCode { get; set; }

        /// <summary>
        /// Drawing number from item master data where it exists.
        /// </summary>
        public string? DrawingNumber { get; set; }

        /// <summary>
        /// Origin of the work order (production, goods receipt).
        /// </summary>
        public string? Type { get; set; }

        /// <summary>
        /// Inspection order identifier.
        /// </summary>
        public string? InspectionOrder { get; set; }

        /// <summary>
        /// Short supplier batch number.
        /// </summary>
        public string? BatchNumber { get; set; }

        /// <summary>
        /// Short batch data needed for inspections.
        /// </summary>
        public string? Info { get; set; }

        /// <summary>
        /// Reference code to production.
        /// </summary>
        public int? ProductionDocEntry { get; set; }

        /// <summary>
        /// Reference code to production order position.
        /// </summary>
        public int? ProductionPositionId { get; set; }

        /// <summary>
        /// User-defined data column: LngPosID.
        /// </summary>
        public int? ProductionPosId { get; set; }

        /// <summary>
        /// Closed flag indicating if the batch inspection is closed.
        /// </summary>
        public string? ClosedFlag { get; set; }

        /// <summary>
        /// Work order node ID reference to goods receipt batch.
        /// </summary>
        public string? OrderNodeId { get; set; }

        /// <summary>
        /// User-defined field 1.
        /// </summary>
        public string? UDF1 { get; set; }

        /// <summary>
        /// User-defined field 2.
        /// </summary>
        public string? UDF2 { get; set; }

        /// <summary>
        /// User-defined field 3.
        /// </summary>
        public string? UDF3 { get; set; }

        /// <summary>
        /// User-defined field 4.
        /// </summary>
        public string? UDF4 { get; set; }

        /// <summary>
        /// Indicates if production measurement is not available.
        /// </summary>
        public int? ProductionMeasurement { get; set; }

        /// <summary>
        /// Inspection flag: 0 = open, 1 = passed, 2 = rejected, 9 = blocked.
        /// </summary>
        public string? InspectionFlag { get; set; }

        /// <summary>
        /// Block reason code ID.
        /// </summary>
        public string? BlockReason { get; set; }

        /// <summary>
        /// Block reason ID from BEAS_QSGRUND matching.
        /// </summary>
        public string? BlockReasonId { get; set; }

        /// <summary>
        /// Valuation ID from quality control valuation.
        /// </summary>
        public string? ValuationId { get; set; }

        /// <summary>
        /// Valuation description.
        /// </summary>
        public string? ValuationText { get; set; }

        /// <summary>
        /// Release automatic flag.
        /// </summary>
        public int? ReleaseAutomatic { get; set; }

        /// <summary>
        /// Release flag.
        /// </summary>
        public int? Release { get; set; }

        /// <summary>
        /// Person ID who released the batch inspection.
        /// </summary>
        public string? ReleasePersonId { get; set; }

        /// <summary>
        /// Person name who released the batch inspection.
        /// </summary>
        public string? ReleasePersonName { get; set; }

        /// <summary>
        /// Station ID where the release occurred.
        /// </summary>
        public string? ReleaseStationId { get; set; }

        /// <summary>
        /// Release date.
        /// </summary>
        public DateTime? ReleaseDate { get; set; }

        /// <summary>
        /// Document entry reference from goods receipt/production.
        /// </summary>
        public int? DocEntry { get; set; }

        /// <summary>
        /// Distribution/batch number reference.
        /// </summary>
        public string? DistNumber { get; set; }

        /// <summary>
        /// Timestamp when the record was created.
        /// </summary>
        public DateTime? CreatedTimestamp { get; set; }

        /// <summary>
        /// User who created the record.
        /// </summary>
        public string? CreatedUser { get; set; }

        /// <summary>
        /// Timestamp when the record was last modified.
        /// </summary>
        public DateTime? ModifiedTimestamp { get; set; }

        /// <summary>
        /// User who last modified the record.
        /// </summary>
        public string? ModifiedUser { get; set; }

        /// <summary>
        /// Bitmap associated with the block reason.
        /// </summary>
        public string? BlockReasonBitmap { get; set; }

        /// <summary>
        /// Color associated with the block reason.
        /// </summary>
        public int? BlockReasonColorId { get; set; }

        /// <summary>
        /// Release block flag for the block reason.
        /// </summary>
        public int? BlockReasonReleaseBlock { get; set; }

        /// <summary>
        /// Bitmap associated with the valuation.
        /// </summary>
        public string? ValuationBitmap { get; set; }

        /// <summary>
        /// Color associated with the valuation.
        /// </summary>
        public int? ValuationColorId { get; set; }

        /// <summary>
        /// Measure points that still require a value before the batch can progress (LIMITID IS NULL).
        /// </summary>
        public int OpenMeasurePoints { get; set; }

        /// <summary>
        /// Measure points carrying a technical error — either a non-numeric sentinel value (source = 1) or
        /// a numeric value outside the stored limit bounds (LowerLimit/UpperLimit per item drawing;
        /// LIMITID itself is repurposed as a numeric link for source-7 rows).
        /// </summary>
        public int ErrorMeasurePoints { get; set; }

        /// <summary>
        /// Distinct inspection-plan nodes (INSPECTIONPOINTSPERPOS grouped by NODEID) with no vote yet.
        /// </summary>
        public int OpenReleasePoints { get; set; }

        /// <summary>
        /// Last change timestamp - the most recent value across the batch's audit fields and the latest of its measurement options.
        /// </summary>
        public DateTime? LastChange { get; set; }

        /// <summary>
        /// Work order number (BATCH.CHARGEID) for the lot.
        /// </summary>
        public string ChargeId { get; set; } = string.Empty;

        /// <summary>
        /// Inspection-order node id (BATCH.NODEID) tying the lot to its row in BEAS_QSINSPECTIONORDERS.
        /// </summary>
        public string NodeId { get; set; } = string.Empty;
    }
}
