/*
 * Maps table BEAS_WST to an EF Core entity keyed by Code, translating the table's column names
 * into English property names through Column attributes. It is tagged as auditable and as the
 * raw-materials permission resource. A property can be renamed as long as its Column attribute
 * still names the same database column.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Item.RawMaterial
{
    [Table("BEAS_WST")]
    [Microsoft.EntityFrameworkCore.PrimaryKey(nameof(Code))]
    [Auditable("RawMaterial", Category = "MasterData")]
    [PermissionResource("raw-materials", Category = "Master Data", Module = "Items")]
    internal class RawMaterialDB
    {
        /// <summary>
        /// Primary key: required, at most 20 characters, unique per row.
        /// </summary>
        [Key]
        [Column("WST_ID")]
        [StringLength(20)]
        public required string Code { get; set; }

        [Column("BEZ")]
        [StringLength(100)]
        public required string Description { get; set; }

        [Column("GROUPID")]
        [StringLength(100)]
        public string? GroupId { get; set; }

        /// <summary>
        /// Density and Price are nullable with no range here; RawMaterialDto adds a non-negative
        /// check.
        /// </summary>
        [Column("DICHTE")]
        public decimal? Density { get; set; }

        [Column("PRICE1")]
        public decimal? Price { get; set; }

        [Column("PROPERTIE1")]
        public decimal? Property1 { get; set; }

        [Column("PROPERTIE2")]
        public decimal? Property2 { get; set; }

        [Column("PROPERTIE3")]
        public decimal? Property3 { get; set; }

        [Column("PROPERTIE4")]
        public decimal? Property4 { get; set; }

        /// <summary>
        /// UDF1 to UDF4 are free text capped at 50 characters each.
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
        /// Creation and modification stamps are nullable and not set by this class; user names are
        /// capped at 25 characters.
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
