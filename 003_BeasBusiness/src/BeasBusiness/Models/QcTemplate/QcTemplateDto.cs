namespace BeasBusiness.Models.QcTemplate
{
    /// <summary>
    /// Data transfer object for quality control template.
    /// Used for API communication between frontend and backend.
    /// </summary>
    public class QcTemplateDto
    {
        /// <summary>
        /// Unique quality control template code.
        /// </summary>
        public required string Code { get; set; }

        /// <summary>
        /// Description of the quality control template.
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// Bitmap name for display purposes in the client.
        /// </summary>
        public string? Bitmap { get; set; }

        /// <summary>
        /// User-defined data column: Color ID.
        /// </summary>
        public int? ColorId { get; set; }

        /// <summary>
        /// Group identifier from BEAS_QSVALUATION table.
        /// </summary>
        public string? GroupId { get; set; }

        /// <summary>
        /// Group bitmap resolved from the QC valuation group.
        /// </summary>
        public string? GroupBitmap { get; set; }

        /// <summary>
        /// Group color resolved from the QC valuation group.
        /// </summary>
        public int? GroupColorId { get; set; }

        /// <summary>
        /// Relevance flag: 0 = does not apply, 1 = option, 2 = required.
        /// </summary>
        public string? Relevant { get; set; }

        /// <summary>
        /// Measuring equipment identifier.
        /// </summary>
        public string? MeId { get; set; }

        /// <summary>
        /// Print flag for system print.
        /// </summary>
        public string? PrintFlag { get; set; }

        /// <summary>
        /// Type of measurement: E = measurement, Q = attribute check, V = visual check.
        /// </summary>
        public string? Type { get; set; }

        /// <summary>
        /// Tool identifier.
        /// </summary>
        public string? ToolId { get; set; }

        /// <summary>
        /// Type value.
        /// </summary>
        public string? TypeValue { get; set; }

        /// <summary>
        /// Rule identifier.
        /// </summary>
        public string? RuleId { get; set; }

        /// <summary>
        /// Only all purchase order receipt: 1 = yes, 0 = no.
        /// </summary>
        public int? OnlyAllPoReceipt { get; set; }

        /// <summary>
        /// Only all measured position: 1 = yes, 0 = no.
        /// </summary>
        public int? OnlyAllMeasuredPosition { get; set; }

        /// <summary>
        /// Always after error: 1 = yes, 0 = no.
        /// </summary>
        public int? AllwaysAfterError { get; set; }

        /// <summary>
        /// Manual release: 1 = yes, 0 = no.
        /// </summary>
        public int? ManualRelease { get; set; }

        /// <summary>
        /// Card code from Business Partner master data.
        /// </summary>
        public string? CardCode { get; set; }

        /// <summary>
        /// Automatic release flag.
        /// </summary>
        public int? ReleaseAutomatic { get; set; }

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
        /// Script content.
        /// </summary>
        public string? Script { get; set; }

        /// <summary>
        /// QC pick list reference.
        /// </summary>
        public string? QCPickList { get; set; }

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
