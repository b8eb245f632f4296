namespace BeasBusiness.Models.Item.ItemPriceList;

using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Item.PriceList;
using Microsoft.EntityFrameworkCore;
using global::System.ComponentModel.DataAnnotations;
using global::System.ComponentModel.DataAnnotations.Schema;

/// <summary>
/// Database representation of an item's price list entry in SAP B1 (ITM1 table).
/// Maps to the current database schema.
/// </summary>
[Table("ITM1")]
[PrimaryKey(nameof(ItemCode), nameof(PriceListNum))]
[NotAuditable("Read-only SAP price list data; maintained by SAP, not by this service")]
[PermissionResource("item-price-lists", Module = "Items", Category = "Master Data",
    Description = "Price lists of an item — the item screen's Price List", ReadOnly = true)]
internal class ItemPriceListDB
{
    /// <summary>
    /// Item code (PK) - matches i.ItemCode
    /// </summary>
    [Column("ItemCode")]
    [StringLength(50)]
    public required string ItemCode { get; set; }

    /// <summary>
    /// Price list number - part of composite PK
    /// </summary>
    [Column("PriceList")]
    public short PriceListNum { get; set; }

    /// <summary>
    /// Price amount
    /// </summary>
    [Column("Price")]
    [Precision(19, 6)]
    public decimal? Price { get; set; }

    /// <summary>
    /// Currency code (ISO 4217)
    /// </summary>
    [Column("Currency")]
    [StringLength(3)]
    public string? Currency { get; set; }

    /// <summary>
    /// Manual override flag (Y/N)
    /// </summary>
    [Column("Ovrwritten")]
    [StringLength(1)]
    public string? Overwritten { get; set; }

    /// <summary>
    /// Conversion factor
    /// </summary>
    [Column("Factor")]
    [Precision(19, 6)]
    public decimal? Factor { get; set; }

    /// <summary>Base price list number</summary>
    [Column("BasePLNum")]
    public short? BasePriceListNum { get; set; }

    /// <summary>
    /// This is the second relationship to PriceListDB. Because two navigations point at the same
    /// type, each ForeignKey attribute tells EF Core which column backs it: BasePriceListNum here
    /// and PriceListNum below. Without them, EF Core could not work out which key pairs with which
    /// navigation. The entity is marked read-only for permissions and is excluded from auditing.
    /// </summary>
    [ForeignKey("BasePriceListNum")]
    public virtual PriceListDB? BasePriceList { get; set; }

    #region Navigation Properties

    /// <summary>Navigation property to PriceList</summary>
    [ForeignKey("PriceListNum")]
    public virtual PriceListDB? PriceList { get; set; }

    #endregion
}
