/*
 * Maps BEAS_WAGETYPE to an EF Core entity keyed by the wage type code. Each row carries a
 * description, KststId, cost carrier, colour, bitmap id, four user fields, and creation and change
 * stamps. The class is declared as the 'wage-types' permission resource and is audited as
 * WageType.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.WageType
{
    [PermissionResource("wage-types",
      Category = "Master Data",
      Module = "Attendance")]
    [Table("BEAS_WAGETYPE")]
    [Auditable("WageType", Category = "Attendance")]
    internal class WageTypeDB
    {
        /// <summary>
        /// Declared nullable here, while WageTypeDomain requires it. The 20-character limit matches
        /// the check in WageTypeDomain.Validate.
        /// </summary>
        [Key]
        [Column("WAGETYPE")]
        [StringLength(20)]
        public string? WageType { get; set; }

        /// <summary>
        /// The 255-character limit matches the Description check in WageTypeDomain.Validate.
        /// </summary>
        [Column("DESCRIPTION")]
        [StringLength(255)]
        public string? Description { get; set; }

        [Column("KSTST_ID")]
        [StringLength(20)]
        public string? KststId { get; set; }

        [Column("COSTCARRIER")]
        [StringLength(20)]
        public string? CostCarrier { get; set; }

        [Column("Color")]
        public int? Color { get; set; }

        [Column("BITMAP_ID")]
        [StringLength(50)]
        public string? BitmapId { get; set; }

        /// <summary>
        /// The four user fields are each limited to 50 characters and are not validated by
        /// WageTypeDomain.
        /// </summary>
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
        /// The audit stamps exist here and in WageTypeDto but not in WageTypeDomain, so they do not
        /// pass through the domain model.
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
