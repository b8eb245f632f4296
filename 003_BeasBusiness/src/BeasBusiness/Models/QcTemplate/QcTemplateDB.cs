using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.QcTemplate
{
    /// <summary>
    /// Database model for BEAS_QS table.
    /// Represents a quality control template in the BEAS ERP system.
    /// </summary>
    [PermissionResource("qc-templates", Category = "Master Data", Module = "Quality")]
    [Table("BEAS_QS")]
    [PrimaryKey(nameof(Code))]
    [Auditable("QcTemplate", Category = "QualityControl")]
    internal class QcTemplateDB
    {
        /// <summary>
        /// Unique quality control template code.
        /// Primary key, maps to QS_ID column.
        /// </summary>
        [Key]
        [Column("QS_ID")]
        [StringLength(50)]
        public required string Code { get; set; }

        /// <summary>
        /// Description of the quality control template.
        /// </summary>
        [Column("BEZ")]
        public string? Description { get; set; }

        /// <summary>
        /// Bitmap name for display purposes in the client.
        /// </summary>
        [Column("BITMAP")]
        [StringLength(100)]
        public string? Bitmap { get; set; }

        /// <summary>
        /// User-defined data column: Color ID.
        /// </summary>
        [Column("COLOR_ID")]
        public int? ColorId { get; set; }

        /// <summary>
        /// Group identifier from BEAS_QSVALUATION table.
        /// </summary>
        [Column("GROUP_ID")]
        [StringLength(20)]
        public string? GroupId { get; set; }

        /// <summary>
        /// Relevance flag: 0 = does not apply, 1 = option, 2 = required.
        /// </summary>
        [Column("RELEVANT")]
        [StringLength(1)]
        public string? Relevant { get; set; }

        /// <summary>
        /// Measuring equipment identifier.
        /// </summary>
        [Column("ME_ID")]
        [StringLength(20)]
        public string? MeId { get; set; }

        /// <summary>
        /// Print flag for system print.
        /// </summary>
        [Column("DRUCKKZ")]
        [StringLength(1)]
        public string? PrintFlag { get; set; }

        /// <summary>
        /// Type of measurement: E = measurement, Q = attribute check, V = visual check.
        /// </summary>
        [Column("TYP")]
        [StringLength(1)]
        public string? Type { get; set; }

        /// <summary>
        /// Tool identifier.
        /// </summary>
        [Column("WKZ_ID")]
        [StringLength(20)]
        public string? ToolId { get; set; }

        /// <summary>
        /// Type value.
        /// </summary>
        [Column("TYPVALUE")]
        [StringLength(50)]
        public string? TypeValue { get; set; }

        /// <summary>
        /// Rule identifier.
        /// </summary>
        [Column("RuleId")]
        [StringLength(50)]
        public string? RuleId { get; set; }

        /// <summary>
        /// Only all purchase order receipt: 1 = yes, 0 = no.
        /// </summary>
        [Column("OnlyAllPoReceipt")]
        public int? OnlyAllPoReceipt { get; set; }

        /// <summary>
        /// Only all measured position: 1 = yes, 0 = no.
        /// </summary>
        [Column("OnlyAllMeasuredPosition")]
        public int? OnlyAllMeasuredPosition { get; set; }

        /// <summary>
        /// Always after error: 1 = yes, 0 = no.
        /// </summary>
        [Column("AllwaysAfterError")]
        public int? AllwaysAfterError { get; set; }

        /// <summary>
        /// Manual release: 1 = yes, 0 = no.
        /// </summary>
        [Column("ManualRelease")]
        public int? ManualRelease { get; set; }

        /// <summary>
        /// Card code from Business Partner master data.
        /// </summary>
        [Column("CardCode")]
        [StringLength(50)]
        public string? CardCode { get; set; }

        /// <summary>
        /// Automatic release flag.
        /// </summary>
        [Column("ReleaseAutomatic")]
        public int? ReleaseAutomatic { get; set; }

        /// <summary>
        /// User-defined field 1.
        /// </summary>
        [Column("UDF1")]
        [StringLength(100)]
        public string? UDF1 { get; set; }

        /// <summary>
        /// User-defined field 2.
        /// </summary>
        [Column("UDF2")]
        [StringLength(100)]
        public string? UDF2 { get; set; }

        /// <summary>
        /// User-defined field 3.
        /// </summary>
        [Column("UDF3")]
        [StringLength(100)]
        public string? UDF3 { get; set; }

        /// <summary>
        /// User-defined field 4.
        /// </summary>
        [Column("UDF4")]
        [StringLength(100)]
        public string? UDF4 { get; set; }

        /// <summary>
        /// Script content.
        /// </summary>
        [Column("SCRIPT")]
        public string? Script { get; set; }

        /// <summary>
        /// QC pick list reference.
        /// </summary>
        [Column("QCPickList")]
        [StringLength(255)]
        public string? QCPickList { get; set; }

        /// <summary>
        /// Timestamp when the record was created.
        /// </summary>
        [Column("ERFTSTAMP")]
        public DateTime? CreatedTimestamp { get; set; }

        /// <summary>
        /// User who created the record.
        /// </summary>
        [Column("ERFUSER")]
        [StringLength(25)]
        public string? CreatedUser { get; set; }

        /// <summary>
        /// Timestamp when the record was last modified.
        /// </summary>
        [Column("ANDTSTAMP")]
        public DateTime? ModifiedTimestamp { get; set; }

        /// <summary>
        /// User who last modified the record.
        /// </summary>
        [Column("ANDUSER")]
        [StringLength(25)]
        public string? ModifiedUser { get; set; }
    }
}
