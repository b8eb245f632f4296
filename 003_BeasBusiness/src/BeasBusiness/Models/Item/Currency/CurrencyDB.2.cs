/*
 * Maps OCRN currency rows keyed by the three-character CurrCode, exposed as Code, and registers
 * 'currencies' as a read-only lookup resource. Locked stays a raw one-character string here.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Item.Currency;

// OCRN - Currency Master Data. Read-only.
[Table("OCRN")]
[PrimaryKey(nameof(Code))]
[PermissionResource("currencies", Category = "Master Data", Module = "SAP Lookups", ReadOnly = true)]
internal class CurrencyDB
{
    /// <summary>
    /// Declared required, so an instance cannot be built without a Code.
    /// </summary>
    [Key]
    [Column("CurrCode")]
    [StringLength(3)]
    public required string Code { get; set; }

    [Column("CurrName")]
    [StringLength(20)]
    public string? Name { get; set; }

    [Column("ISOCurrCod")]
    [StringLength(3)]
    public string? IsoCode { get; set; }

    [Column("Locked")]
    [StringLength(1)]
    public string? Locked { get; set; }
}
