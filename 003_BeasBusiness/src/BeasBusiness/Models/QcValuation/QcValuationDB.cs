using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.QcValuation
{
    /// <summary>
    /// Database model for BEAS_QSVALUATION table.
    /// Represents a quality control valuation configuration.
    /// </summary>
    [PermissionResource("qc-valuations", Category = "Master Data", Module = "Quality", ReadOnly = true)]
    [Table("BEAS_QSVALUATION")]
    [PrimaryKey(nameof(ValuationId))]
    [Auditable("QcValuation", Category = "QualityControl")]
    internal class QcValuationDB
    {
        /// <summary>
        /// Valuation ID of the quality control valuation.
        /// Primary key.
        /// </summary>
        [Key]
        [Column("ValuationId")]
        [StringLength(20)]
        public required string ValuationId { get; set; }

        /// <summary>
        /// Description of the valuation.
        /// </summary>
        [Column("DESCRIPTION")]
        [StringLength(255)]
        public string? Description { get; set; }

        /// <summary>
        /// Group identifier.
        /// </summary>
        [Column("GROUP_ID")]
        [StringLength(20)]
        public string? GroupId { get; set; }

        /// <summary>
        /// Bitmap name for display in the client.
        /// </summary>
        [Column("BITMAP")]
        [StringLength(50)]
        public string? Bitmap { get; set; }

        /// <summary>
        /// Color ID from the BEAS_COLORS table.
        /// </summary>
        [Column("COLORID")]
        public int? ColorId { get; set; }

        /// <summary>
        /// In order: 1 = yes, 0 = no.
        /// </summary>
        [Column("InOrder")]
        public int? InOrder { get; set; }

        /// <summary>
        /// In measuring: 1 = yes, 0 = no.
        /// </summary>
        [Column("InMeasuring")]
        public int? InMeasuring { get; set; }

        /// <summary>
        /// In measuring position: 1 = yes, 0 = no.
        /// </summary>
        [Column("InMeasuringPos")]
        public int? InMeasuringPos { get; set; }

        /// <summary>
        /// Validity from date.
        /// </summary>
        [Column("FromDate")]
        public DateTime? FromDate { get; set; }

        /// <summary>
        /// Validity to date.
        /// </summary>
        [Column("ToDate")]
        public DateTime? ToDate { get; set; }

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
