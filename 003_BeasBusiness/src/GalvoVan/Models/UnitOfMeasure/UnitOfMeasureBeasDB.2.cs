/*
 * Maps the BEAS_ME table to an Entity Framework Core entity, one row per unit code. Each row holds
 * the singular and plural display texts and a decimal-places setting. It also holds MRP and
 * work-order default rounding settings, creation and change stamps, and an optional navigation to
 * the matching SAP unit record.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.UnitOfMeasure
{
    /// <summary>
    /// PrimaryKey and the Key attribute both name UomCode, so the unit code alone identifies a row.
    /// </summary>
    [Table("BEAS_ME")]
    [PrimaryKey(nameof(UomCode))]
    [Auditable("UnitOfMeasure", Category = "MasterData")]
    [NoPermissionResource("Covered by 'units-of-measure'")]
    internal class UnitOfMeasureBeasDB
    {
        /// <summary>
        /// The code is limited to 20 characters; being required, every object initializer must set
        /// it.
        /// </summary>
        [Key]
        [Column("ME_ID")]
        [StringLength(20)]
        public required string UomCode { get; set; }

        [Column("TEXTSINGULAR")]
        [StringLength(30)]
        public string? TextSingular { get; set; }

        [Column("TEXTPLURAL")]
        [StringLength(30)]
        public string? TextPlural { get; set; }

        /// <summary>
        /// Stored with precision 19 and scale 6; required, unlike the rounding fields below, which
        /// may stay null.
        /// </summary>
        [Column("ANZDEZ")]
        [Precision(19, 6)]
        public required decimal Decimals { get; set; }

        [Column("MRPRUNDUNGTYP")]
        public int? MrpRoundingType { get; set; }

        [Column("MRPRUNDUNGDEC")]
        public int? MrpRoundingDecimals { get; set; }

        /// <summary>
        /// Mapped to the work-order default rounding columns, so these values are the defaults
        /// rather than per-order settings.
        /// </summary>
        [Column("WORKORDERROUNDTYPEDEFAULT")]
        public int? BomRoundingType { get; set; }

        [Column("WORKORDERROUNDDECDEFAULT")]
        public int? BomRoundingDecimals { get; set; }

        [Column("ERFTSTAMP")]
        public DateTime? CreatedTimestamp { get; set; }

        /// <summary>
        /// User names in both audit columns are limited to 25 characters.
        /// </summary>
        [Column("ERFUSER")]
        [StringLength(25)]
        public string? CreatedUser { get; set; }

        [Column("ANDTSTAMP")]
        public DateTime? ModifiedTimestamp { get; set; }

        [Column("ANDUSER")]
        [StringLength(25)]
        public string? ModifiedUser { get; set; }

        // Navigation property for the SAP UoM
        internal virtual UnitOfMeasureSapDB? UnitOfMeasureSap { get; set; }
    }
}
