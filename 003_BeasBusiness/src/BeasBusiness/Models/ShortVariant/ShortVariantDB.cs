/*
 * Maps BEAS_SHORTVARIANT as read-only reference data that is not audited. It is keyed by a
 * single-character code, so the table holds at most one row per character. SCHEMA_ID surfaces as
 * CalculationSchema.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.ShortVariant
{
    [NotAuditable("Reference data — read-only short-variant lookup.")]
    [PermissionResource("short-variants", Category = "Master Data", Module = "Calculation", ReadOnly = true)]
    [Table("BEAS_SHORTVARIANT")]
    [PrimaryKey(nameof(Code))]
    internal class ShortVariantDB
    {
        /// <summary>
        /// StringLength(1) caps the key at one character; it does not by itself reject an empty
        /// code.
        /// </summary>
        [Key, Column("SHORTVARIANT"), StringLength(1)]
        public required string Code { get; set; }

        [Column("DESCRIPTION"), StringLength(100)]
        public string? Description { get; set; }

        [Column("SCHEMA_ID"), StringLength(20)]
        public string? CalculationSchema { get; set; }

        [Column("PriceList"), StringLength(10)]
        public string? PriceList { get; set; }
    }
}
