/*
 * Maps PCH1 invoice lines, keyed on DocEntry and LineNum, with quantities, line status, base
 * document columns and the work order link held in U_belnrid, U_belposid and U_posid.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.PurchaseInvoice;

[NoPermissionResource("Read-only work order linkage lookup")]
[Table("PCH1")]
[PrimaryKey(nameof(DocEntry), nameof(LineNum))]
internal class PurchaseInvoiceLineDB
{
  [Key]
  [Column("DocEntry")]
  public int DocEntry { get; set; }

  [Key]
  [Column("LineNum")]
  public int LineNum { get; set; }

  [StringLength(50)]
  [Column("ItemCode")]
  public string? ItemCode { get; set; }

  /// <summary>
  /// VisOrder is a non-nullable int, so a NULL in that column would fail materialization, unlike
  /// the nullable fields around it.
  /// </summary>
  [Column("VisOrder")]
  public int VisOrder { get; set; }

  /// <summary>
  /// Each decimal here uses Precision(19, 6), which allows at most 13 integer and 6 fractional
  /// digits.
  /// </summary>
  [Precision(19, 6)]
  [Column("InvQty")]
  public decimal? InventoryQuantity { get; set; }

  [StringLength(1)]
  [Column("LineStatus")]
  public string? LineStatus { get; set; }

  /// <summary>
  /// BaseType is an int while BeasBaseType is a string of up to 20 characters, so the two base-type
  /// columns cannot be compared directly.
  /// </summary>
  [Column("BaseType")]
  public int? BaseType { get; set; }

  [Column("BaseEntry")]
  public int? BaseEntry { get; set; }

  [Column("BaseLine")]
  public int? BaseLine { get; set; }

  [Column("U_belnrid")]
  public int? WoId { get; set; }

  [Column("U_belposid")]
  public int? WoPosId { get; set; }

  [Column("U_posid")]
  public int? WoOperationId { get; set; }

  [StringLength(20)]
  [Column("U_beas_basetype")]
  public string? BeasBaseType { get; set; }

  [Column("U_beas_basedocentry")]
  public int? BeasBaseDocEntry { get; set; }

  [StringLength(50)]
  [Column("U_beas_ver")]
  public string? Version { get; set; }

  [Precision(19, 6)]
  [Column("Quantity")]
  public decimal? Quantity { get; set; }

  [Precision(19, 6)]
  [Column("OpenCreQty")]
  public decimal? OpenCreditQuantity { get; set; }

  [Precision(19, 6)]
  [Column("LineTotal")]
  public decimal? LineTotal { get; set; }

  [Precision(19, 6)]
  [Column("U_beas_fpq")]
  public decimal? WoProduceQuantity { get; set; }
}
