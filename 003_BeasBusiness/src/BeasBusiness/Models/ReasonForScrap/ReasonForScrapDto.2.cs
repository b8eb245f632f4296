namespace BeasBusiness.Models.ReasonForScrap
{
    /// <summary>
    /// Data transfer object for reason for scrap.
    /// Used for API communication between frontend and backend.
    /// </summary>
    public class ReasonForScrapDto
    {
        /// <summary>
        /// Scrap reason ID of the reason for scrap.
        /// </summary>
        public required string ScrapId { get; set; }

        /// <summary>
        /// Description of the reason for scrap.
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// Active status: 1 = active, 0 = inactive.
        /// </summary>
        public int? Active { get; set; }

        /// <summary>
        /// Lock description: 1 = locked, 0 = not locked.
        /// </summary>
        public int? LockDescription { get; set; }

        /// <summary>
        /// Check quantity: 1 = check, 0 = do not check.
        /// </summary>
        public int? CheckQuantity { get; set; }

        /// <summary>
        /// Filter production type - must be an enumerated value.
        /// </summary>
        public string? FilterProductionType { get; set; }

        /// <summary>
        /// Filter resource ID - must be an enumerated value.
        /// </summary>
        public string? FilterResourceId { get; set; }

        /// <summary>
        /// Filter person ID - must be an enumerated value.
        /// </summary>
        public string? FilterPersonId { get; set; }

        /// <summary>
        /// Bitmap name for display in the client.
        /// </summary>
        public string? BitmapName { get; set; }

        /// <summary>
        /// Color ID from the BEAS_COLORS table.
        /// </summary>
        public int? Color { get; set; }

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
