namespace BeasBusiness.Models.QcValuation
{
    /// <summary>
    /// Data transfer object for QC Valuation.
    /// Used for API communication between frontend and backend.
    /// </summary>
    public class QcValuationDto
    {
        /// <summary>
        /// Valuation ID of the quality control valuation.
        /// Primary key.
        /// </summary>
        public required string ValuationId { get; set; }

        /// <summary>
        /// Description of the valuation.
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// Group identifier.
        /// </summary>
        public string? GroupId { get; set; }

        /// <summary>
        /// Group bitmap resolved from the group row.
        /// </summary>
        public string? GroupBitmap { get; set; }

        /// <summary>
        /// Group color resolved from the group row.
        /// </summary>
        public int? GroupColorId { get; set; }

        /// <summary>
        /// Bitmap name for display in the client.
        /// </summary>
        public string? Bitmap { get; set; }

        /// <summary>
        /// Color ID from the BEAS_COLORS table.
        /// </summary>
        public int? ColorId { get; set; }

        /// <summary>
        /// In order.
        /// </summary>
        public bool InOrder { get; set; }

        /// <summary>
        /// In measuring.
        /// </summary>
        public bool InMeasuring { get; set; }

        /// <summary>
        /// In measuring position.
        /// </summary>
        public bool InMeasuringPos { get; set; }

        /// <summary>
        /// Validity from date.
        /// </summary>
        public DateTime? FromDate { get; set; }

        /// <summary>
        /// Validity to date.
        /// </summary>
        public DateTime? ToDate { get; set; }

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
    }
}
