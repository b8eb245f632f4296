using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ItemPrice;

/// <summary>
/// Unified read model for the MRP Wizard's SAP price tab — one row per applicable price
/// (special price, special period price, or quantity break). <see cref="LineNum"/>
/// carries the period-price line (SPP1); the quantity-break fields come from SPP2.
/// </summary>
public class ItemPriceDto
{
    public required string ItemCode { get; set; }
    public required string CardCode { get; set; }
    /// <summary>
    /// Customer name (OCRD.CardName), looked up server-side from <see cref="CardCode"/>.
    /// Null when the card record isn't found.
    /// </summary>
    public string? CardName { get; set; }
    /// <summary>
    /// The SPP1 period line for this row; identifies which period price applies.
    /// </summary>
    public short LineNum { get; set; }
    public decimal? Price { get; set; }
    public string? Currency { get; set; }
    public decimal? Discount { get; set; }
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    /// <summary>Optional SPP1-only net price.</summary>
    public decimal? PeriodPrice { get; set; }
    /// <summary>
    /// Currency of PeriodPrice, which may differ from Currency on the header.
    /// </summary>
    public string? PeriodCurrency { get; set; }
    /// <summary>SPP2 line number that supplied this row's amount; 0 for OSPP/SPP1 rows.</summary>
    public short QuantityLineNum { get; set; }
    /// <summary>
    /// Quantity-break threshold and its price, currency and discount, all from SPP2.
    /// </summary>
    public decimal? QuantityAmount { get; set; }
    public decimal? QuantityPrice { get; set; }
    public string? QuantityCurrency { get; set; }
    public decimal? QuantityDiscount { get; set; }
}

/// <summary>SAP special net-price header row (OSPP) — row-stream lookup.</summary>
[Table("OSPP")]
[PrimaryKey(nameof(CardCode), nameof(ItemCode))]
[NoPermissionResource("SAP special-price lookup for the MRP Wizard results (Price tab); covered by 'mrp-scenarios'")]
internal class ItemSpecialPriceDB
{
    [Column("ItemCode"), StringLength(50)]
    public required string ItemCode { get; set; }

    [Column("CardCode"), StringLength(15)]
    public required string CardCode { get; set; }

    /// <summary>
    /// Monetary and percentage columns use precision 19, scale 6 throughout the price tables.
    /// </summary>
    [Column("Price"), Precision(19, 6)]
    public decimal? Price { get; set; }

    [Column("Currency"), StringLength(3)]
    public string? Currency { get; set; }

    [Column("Discount"), Precision(19, 6)]
    public decimal? Discount { get; set; }

    /// <summary>
    /// Single-character SAP validity flag kept as raw text.
    /// </summary>
    [Column("Valid"), StringLength(1)]
    public string? Valid { get; set; }

    [Column("ValidFrom")]
    public DateTime? ValidFrom { get; set; }

    [Column("ValidTo")]
    public DateTime? ValidTo { get; set; }
}

/// <summary>SAP special period-price detail (SPP1) — row-stream lookup.</summary>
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
    /// Column name is upper case in the database; part of the three-part key.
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

/// <summary>SAP special quantity-break detail (SPP2) — row-stream lookup.</summary>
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
    /// Links the quantity break to its SPP1 period line; together with SPP2LineNum it keys the
    /// break within one card and item.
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
