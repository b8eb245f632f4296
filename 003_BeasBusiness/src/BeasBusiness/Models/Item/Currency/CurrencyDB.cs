/*
 * Maps the OCRN currency table for Entity Framework Core, keyed by the currency code, and defines
 * the DTO handed to callers. Its permission resource is marked read-only.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Item.Currency;

/// <summary>
/// Currency (OCRN) — currency master-data lookup.
/// </summary>
[Table("OCRN")]
[PrimaryKey(nameof(Code))]
[PermissionResource("currencies", Category = "Master Data", Module = "SAP Lookups", ReadOnly = true)]
internal class CurrencyDB
{
    /// <summary>
    /// The key is required, so an entity cannot be built without its code.
    /// </summary>
    [Key, Column("CurrCode"), StringLength(3)]
    public required string Code { get; set; }

    [Column("CurrName"), StringLength(20)]
    public string? Name { get; set; }

    [Column("ISOCurrCod"), StringLength(3)]
    public string? IsoCode { get; set; }

    [Column("Locked"), StringLength(1)]
    public string? Locked { get; set; }
}

public class CurrencyDto
{
    public required string Code { get; set; }
    public string? Name { get; set; }
    public string? IsoCode { get; set; }
    /// <summary>
    /// Nullable, so a missing Locked value can stay unknown instead of reading as false.
    /// </summary>
    public bool? Locked { get; set; }
}
