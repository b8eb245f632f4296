/*
 * Maps the product-configurator variant header table BEAS_CAFT_VARIANTE_KOPF, keyed by the integer
 * variant number, for read-only use: the permission resource is marked ReadOnly and auditing is
 * switched off. Each variant can carry an item code, description, price list and project code,
 * each nullable and length-limited.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ProductConfiguration;

[Table("BEAS_CAFT_VARIANTE_KOPF")]
[PrimaryKey(nameof(Variant))]
[NotAuditable("Read-only product-configurator variant header; written by the BEAS desktop configurator.")]
[PermissionResource("product-configurations", Category = "Master Data", Module = "Calculation", ReadOnly = true)]
internal class ProductConfigurationDB
{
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
