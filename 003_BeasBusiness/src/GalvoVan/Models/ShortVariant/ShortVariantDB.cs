/*
 * Maps the read-only short-variant lookup. A one-character code links each variant to a
 * calculation schema id and a price list, and a DTO mirrors these four fields.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.ShortVariant
{
    [PermissionResource("short-variants", Category = "Master Data", Module = "Calculation", ReadOnly = true)]

    [NotAuditable("Reference data — read-only short-variant lookup.")]
    [Table("BEAS_SHORTVARIANT")]
    [PrimaryKey(nameof(Code))]
    internal class ShortVariantDB
    {
        /// <summary>
        /// The key is a single character, so each short variant is told apart by exactly one
        /// character.
        /// </summary>
        [Key]
        [Column("SHORTVARIANT")]
        [StringLength(1)]
        public required string Code { get; set; }  // SHORTVARIANT CHAR(1)

        [Column("DESCRIPTION")]
        [StringLength(100)]
        public string? Description { get; set; }  // DESCRIPTION VARCHAR(100)

        /// <summary>
        /// The property name differs from the column name: CalculationSchema is stored in
        /// SCHEMA_ID.
        /// </summary>
        [Column("SCHEMA_ID")]
        [StringLength(20)]
        public string? CalculationSchema { get; set; }  // SCHEMA_ID VARCHAR(20)

        [Column("PriceList")]
        [StringLength(10)]
        public string? PriceList { get; set; }  // PriceList VARCHAR(10)
    }

    public class ShortVariantDto
    {
        /// <summary>
        /// The DTO carries no length attributes, so the 1, 100, 20 and 10 character limits exist
        /// only on the entity.
        /// </summary>
        public required string Code { get; set; }  // SHORTVARIANT CHAR(1)
        public string? Description { get; set; }  // DESCRIPTION VARCHAR(100)
        public string? CalculationSchema { get; set; }  // SCHEMA_ID VARCHAR(20)
        public string? PriceList { get; set; }  // PriceList VARCHAR(10)
    }
}
