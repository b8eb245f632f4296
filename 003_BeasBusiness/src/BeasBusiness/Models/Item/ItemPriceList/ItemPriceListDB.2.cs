/*
 * Maps ITM1 rows for EF Core, one row per item code and price list number, each with a price, a
 * currency and a link to its PriceListDB. The NotAuditable attribute marks these rows as read-only
 * data kept out of auditing.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Item.PriceList;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Item.ItemPriceList;

[Table("ITM1")]
[PrimaryKey(nameof(ItemCode), nameof(PriceListNum))]
[NotAuditable("Read-only SAP price list data; maintained by SAP, not by this service")]
[NoPermissionResource("Covered by 'items'")]
internal class ItemPriceListDB
{
    [Column("ItemCode")]
    [StringLength(50)]
    public required string ItemCode { get; set; }

    /// <summary>
    /// The number is stored as short, while ItemPriceListDto uses int, so copying it into the DTO
    /// widens it without loss.
    /// </summary>
    [Column("PriceList")]
    public short PriceListNum { get; set; }

    [Column("Price")]
    [Precision(19, 6)]
    public decimal? Price { get; set; }

    [Column("Currency")]
    [StringLength(3)]
    public string? Currency { get; set; }

    /// <summary>
    /// The overwritten flag is a one-character raw value, while the DTO exposes Overwritten as a
    /// bool, so any conversion must interpret this character.
    /// </summary>
    [Column("Ovrwritten")]
    [StringLength(1)]
    public string? Overwritten { get; set; }

    [ForeignKey(nameof(PriceListNum))]
    public virtual PriceListDB? PriceList { get; set; }
}
