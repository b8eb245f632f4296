/*
 * Maps the variant header table BEAS_CAFT_VARIANTE_KOPF to an EF Core entity keyed by the integer
 * VARIANTE column, with four optional text fields capped by StringLength.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ProductConfiguration
{
    [Table("BEAS_CAFT_VARIANTE_KOPF")]
    [PrimaryKey(nameof(Variant))]
    [PermissionResource("product-configurations", Category = "Master Data", Module = "Calculation", ReadOnly = true)]
    [NotAuditable("Read-only product-configurator variant header; written by the BEAS desktop configurator.")]
    internal class ProductConfigurationDB
    {
        /// <summary>
        /// Without a DatabaseGenerated attribute, EF Core's convention treats a single int key as
        /// generated on add, unlike PrecalculationDB.Id.
        /// </summary>
        [Key]
        [Column("VARIANTE")]
        public int Variant { get; set; }

        [Column("ItemCode")]
        [StringLength(50)]
        public string? ItemCode { get; set; }

        [Column("BEZEICHNUNG")]
        [StringLength(255)]
        public string? Description { get; set; }

        [Column("PREISLISTE")]
        [StringLength(32)]
        public string? PriceList { get; set; }

        [Column("PrjCode")]
        [StringLength(20)]
        public string? ProjectCode { get; set; }
    }
}
