/*
 * Maps the BEAS_WAGETYPE table for Entity Framework Core, keyed by the WAGETYPE string. It
 * registers the table under the "wage-types" permission resource and for auditing as "WageType".
 * Property names differ from column names, and the Column attributes bridge the two.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.WageType
{
    [PermissionResource("wage-types", Module = "Master Data", Category = "Attendance")]
    [Table("BEAS_WAGETYPE")]
    [Auditable("WageType", Category = "Attendance")]
    class WageTypeDB
    {
        /// <summary>
        /// The primary key is a nullable string of at most 20 characters. WageTypeDomain.Validate
        /// applies the same 20-character limit and rejects blank values.
        /// </summary>
        [Key]
        [Column("WAGETYPE")]
        [StringLength(20)]
        public string? WageType { get; set; }

        [Column("DESCRIPTION")]
        [StringLength(255)]
        public string? Description { get; set; }

        [Column("KSTST_ID")]
        [StringLength(20)]
        public string? KststId { get; set; }

        [Column("COSTCARRIER")]
        [StringLength(20)]
        public string? CostCarrier { get; set; }

        /// <summary>
        /// Color is a nullable int, unlike the string columns around it.
        /// </summary>
        [Column("Color")]
        public int? Color { get; set; }

        [Column("BITMAP_ID")]
        [StringLength(50)]
        public string? BitmapId { get; set; }

        [Column("UDF1")]
        [StringLength(50)]
        public string? UDF1 { get; set; }

        [Column("UDF2")]
        [StringLength(50)]
        public string? UDF2 { get; set; }

        [Column("UDF3")]
        [StringLength(50)]
        public string? UDF3 { get; set; }

        [Column("UDF4")]
        [StringLength(50)]
        public string? UDF4 { get; set; }

        /// <summary>
        /// The ERF and AND columns hold the creation and last-change stamps and users. WageTypeDto
        /// carries them, but WageTypeDomain does not, so they are not among the editable fields.
        /// </summary>
        [Column("ERFTSTAMP")]
        public DateTime? CreatedTimestamp { get; set; }

        [Column("ERFUSER")]
        [StringLength(25)]
        public string? CreatedUser { get; set; }

        [Column("ANDTSTAMP")]
        public DateTime? ModifiedTimestamp { get; set; }

        [Column("ANDUSER")]
        [StringLength(25)]
        public string? ModifiedUser { get; set; }
    }
}
