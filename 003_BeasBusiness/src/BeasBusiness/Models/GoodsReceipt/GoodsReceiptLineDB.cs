/*
 * Maps IGN1 goods-receipt lines by DocEntry and LineNum, with item, quantity, price and date.
 * Three U_ columns carry WoId, WoPosId and WoOperationId, and Header leads back to the owning OIGN
 * row.
 */
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.GoodsReceipt;

[NoPermissionResource("Covered by 'goods-receipts'")]
[Table("IGN1")]
[PrimaryKey(nameof(DocEntry), nameof(LineNum))]
internal class GoodsReceiptLineDB
{
  /// <summary>
  /// No Column Order is given, so the PrimaryKey attribute alone sets the key order to DocEntry
  /// then LineNum.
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

  [Column("Quantity")]
  [Precision(19, 6)]
  public decimal? Quantity { get; set; }

  [Column("Price")]
  [Precision(19, 6)]
  public decimal? Price { get; set; }

  [Column("DocDate")]
  public DateTime? DocDate { get; set; }

  /// <summary>
  /// These three ids are nullable, so filters on work order must allow lines where they are null.
  /// </summary>
  [Column("U_belnrid")]
  public int? WoId { get; set; }

  [Column("U_belposid")]
  public int? WoPosId { get; set; }

  [Column("U_posid")]
  public int? WoOperationId { get; set; }

  // --- Navigation ---
  [ForeignKey(nameof(DocEntry))]
  public GoodsReceiptDB Header { get; set; } = null!;
}
