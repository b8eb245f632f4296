/*
 * Maps rows of the IGN1 line table to an EF Core entity keyed by DocEntry plus LineNum, so LineNum
 * only has to be unique within one receipt. Header points back to GoodsReceiptDB through DocEntry
 * and pairs with that class's Lines collection. The line has its own DocDate column, which EF Core
 * reads and writes separately from the header's DocDate.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.GoodsReceipt;

// Goods receipt line (IGN1).
[Table("IGN1")]
[PrimaryKey(nameof(DocEntry), nameof(LineNum))]
// Access is governed by the header's 'goods-receipts' ACL resource.
[NoPermissionResource("Covered by 'goods-receipts'")]
internal class GoodsReceiptLineDB
{
    /// <summary>
    /// Both key properties carry [Key], but the composite key's column order comes from the
    /// PrimaryKey attribute, with DocEntry first.
    /// </summary>
    [Key]
    [Column("DocEntry")]
    public int DocEntry { get; set; }

    [Key]
    [Column("LineNum")]
    public int LineNum { get; set; }

    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    [Column("Dscription")]
    [StringLength(200)]
    public string? Description { get; set; }

    /// <summary>
    /// Precision(19, 6) allows 13 digits before the point and 6 after, for example
    /// 1234567890123.123456. Price, Rate, StockPrice and NumPerMsr use the same scale.
    /// </summary>
    [Column("Quantity")]
    [Precision(19, 6)]
    public decimal? Quantity { get; set; }

    [Column("Price")]
    [Precision(19, 6)]
    public decimal? Price { get; set; }

    [Column("DocDate")]
    public DateTime? DocDate { get; set; }

    [Column("Rate")]
    [Precision(19, 6)]
    public decimal? Rate { get; set; }

    [Column("StockPrice")]
    [Precision(19, 6)]
    public decimal? StockPrice { get; set; }

    [Column("NumPerMsr")]
    [Precision(19, 6)]
    public decimal? NumPerMsr { get; set; }

    [Column("WhsCode")]
    [StringLength(8)]
    public string? WhsCode { get; set; }

    [Column("U_beas_basetype")]
    [StringLength(20)]
    public string? BeasBaseType { get; set; }

    [Column("U_beas_basedocentry")]
    public int? BeasBaseDocEntry { get; set; }

    [Column("U_beas_baseline")]
    public int? BeasBaseLine { get; set; }

    [Column("U_belnrid")]
    public int? WoId { get; set; }

    [Column("U_belposid")]
    public int? WoPosId { get; set; }

    [Column("U_posid")]
    public int? WoOperationId { get; set; }

    [Column("U_beas_ver")]
    [StringLength(50)]
    public string? Version { get; set; }

    /// <summary>
    /// ForeignKey makes the key column DocEntry also serve as the link to the header, so there is
    /// no separate header-id column. Header stays null unless it is loaded.
    /// </summary>
    [ForeignKey(nameof(DocEntry))]
    public GoodsReceiptDB? Header { get; set; }
}
