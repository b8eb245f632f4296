/*
 * Maps three nested levels of special prices. OSPP holds one row per business partner and item.
 * SPP1 adds a LineNum for each period. SPP2 is keyed by partner, item, SPP1LineNum and its own
 * SPP2LineNum. CardCode and ItemCode appear in every key and tie the three tables together. Access
 * to all three is checked under 'mrp-scenarios'. Prices and discounts use precision 19, 6, and
 * currencies are limited to three characters.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ItemPrice;

// Special prices (OSPP), period prices (SPP1) and quantity-break prices (SPP2). They are not exposed
// directly; their data is flattened into ItemPriceDto.

[Table("OSPP")]
[PrimaryKey(nameof(CardCode), nameof(ItemCode))]
[NoPermissionResource("SAP special-price lookup for the MRP Wizard results (Price tab); covered by 'mrp-scenarios'")]
internal class ItemSpecialPriceDB
{
    /// <summary>
    /// The PrimaryKey attribute lists CardCode before ItemCode; no property carries Key, so that
    /// attribute alone defines the key.
    /// </summary>
    [Column("ItemCode"), StringLength(50)]
    public required string ItemCode { get; set; }

    [Column("CardCode"), StringLength(15)]
    public required string CardCode { get; set; }

    [Column("Price"), Precision(19, 6)]
    public decimal? Price { get; set; }

    [Column("Currency"), StringLength(3)]
    public string? Currency { get; set; }

    [Column("Discount"), Precision(19, 6)]
    public decimal? Discount { get; set; }

    [Column("Valid"), StringLength(1)]
    public string? Valid { get; set; }

    [Column("ValidFrom")]
    public DateTime? ValidFrom { get; set; }

    [Column("ValidTo")]
    public DateTime? ValidTo { get; set; }
}

[Table("SPP1")]
[PrimaryKey(nameof(CardCode), nameof(ItemCode), nameof(LineNum))]
[NoPermissionResource("SAP period-price lookup for the MRP Wizard results (Price tab); covered by 'mrp-scenarios'")]
internal class ItemSpecialPricePeriodDB
{
    [Column("ItemCode"), StringLength(50)]
    public required string ItemCode { get; set; }

    [Column("CardCode"), StringLength(15)]
    public required string CardCode { get; set; }

    /// <summary>
    /// The column is stored as LINENUM; within one partner-item pair, each period row has a
    /// different value.
    /// </summary>
    [Column("LINENUM")]
    public short LineNum { get; set; }

    [Column("Price"), Precision(19, 6)]
    public decimal? Price { get; set; }

    [Column("Currency"), StringLength(3)]
    public string? Currency { get; set; }

    [Column("Discount"), Precision(19, 6)]
    public decimal? Discount { get; set; }

    [Column("FromDate")]
    public DateTime? FromDate { get; set; }

    [Column("ToDate")]
    public DateTime? ToDate { get; set; }
}

[Table("SPP2")]
[PrimaryKey(nameof(CardCode), nameof(ItemCode), nameof(SPP1LineNum), nameof(SPP2LineNum))]
[NoPermissionResource("SAP quantity-break price lookup for the MRP Wizard results (Price tab); covered by 'mrp-scenarios'")]
internal class ItemSpecialPriceQuantityDB
{
    [Column("ItemCode"), StringLength(50)]
    public required string ItemCode { get; set; }

    [Column("CardCode"), StringLength(15)]
    public required string CardCode { get; set; }

    /// <summary>
    /// Both line numbers are key parts, so several quantity rows can sit under one period line, and
    /// the same SPP2 number can repeat under different periods.
    /// </summary>
    [Column("SPP1LNum")]
    public short SPP1LineNum { get; set; }

    [Column("SPP2LNum")]
    public short SPP2LineNum { get; set; }

    [Column("Amount"), Precision(19, 6)]
    public decimal? Amount { get; set; }

    [Column("Price"), Precision(19, 6)]
    public decimal? Price { get; set; }

    [Column("Currency"), StringLength(3)]
    public string? Currency { get; set; }

    [Column("Discount"), Precision(19, 6)]
    public decimal? Discount { get; set; }
}
