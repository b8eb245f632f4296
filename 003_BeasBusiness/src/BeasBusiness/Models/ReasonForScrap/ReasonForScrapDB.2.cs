using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ReasonForScrap
{
    /// <summary>
    /// Database model for BEAS_REASONFORSCRAP table.
    /// Represents a reason for scrap in the BEAS ERP system.
    /// </summary>
    [PermissionResource("reason-for-scraps", Category = "Master Data", Module = "Materials", ReadOnly = true)]
    [Table("BEAS_REASONFORSCRAP")]
    [PrimaryKey(nameof(ScrapId))]
    [Auditable("ReasonForScrap", Category = "Production")]
    internal class ReasonForScrapDB
    {
        /// <summary>
        /// Scrap reason ID of the reason for scrap.
        /// </summary>
        [Key]
        [Column("SCRAP_ID")]
        [StringLength(30)]
        public required string ScrapId { get; set; }

        /// <summary>
        /// Description of the reason for scrap.
        /// </summary>
        [Column("SCRAPDESCRIPTION")]
        [StringLength(255)]
        public string? Description { get; set; }

        /// <summary>
        /// Active status: 1 = active, 0 = inactive.
        /// </summary>
        [Column("AKTIV")]
        public int? Active { get; set; }

        /// <summary>
        /// Lock description: 1 = locked, 0 = not locked.
        /// </summary>
        [Column("LockDescription")]
        public int? LockDescription { get; set; }

        /// <summary>
        /// Check quantity: 1 = check, 0 = do not check.
        /// </summary>
        [Column("CheckQuantity")]
        public int? CheckQuantity { get; set; }

        /// <summary>
        /// Filter production type - must be an enumerated value.
        /// </summary>
        [Column("FilterFtTyp")]
        [StringLength(255)]
        public string? FilterProductionType { get; set; }

        /// <summary>
        /// Filter resource ID - must be an enumerated value.
        /// </summary>
        [Column("FilterAplatz_id")]
        [StringLength(255)]
        public string? FilterResourceId { get; set; }

        /// <summary>
        /// Filter person ID - must be an enumerated value.
        /// </summary>
        [Column("FilterPers_id")]
        [StringLength(255)]
        public string? FilterPersonId { get; set; }

        /// <summary>
        /// Bitmap name for display in the client.
        /// </summary>
        [Column("BITMAPNAME")]
        [StringLength(50)]
        public string? BitmapName { get; set; }

        /// <summary>
        /// Color ID from the BEAS_COLORS table.
        /// </summary>
        [Column("Color")]
        public int? Color { get; set; }

        /// <summary>
        /// User-defined field 1.
        /// </summary>
        [Column("UDF1")]
        [StringLength(50)]
        public string? UDF1 { get; set; }

        /// <summary>
        /// User-defined field 2.
        /// </summary>
        [Column("UDF2")]
        [StringLength(50)]
        public string? UDF2 { get; set; }

        /// <summary>
        /// User-defined field 3.
        /// </summary>
        [Column("UDF3")]
        [StringLength(50)]
        public string? UDF3 { get; set; }

        /// <summary>
        /// User-defined field 4.
        /// </summary>
        [Column("UDF4")]
        [StringLength(50)]
        public string? UDF4 { get; set; }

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
