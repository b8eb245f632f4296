/*
 * Maps IGE1 goods-issue lines by DocEntry plus LineNum, with item, quantity and three U_beas_base*
 * columns. Permission checks go through "goods-issues".
 */
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.GoodsIssue;

[NoPermissionResource("Covered by 'goods-issues'")]
[Table("IGE1")]
[PrimaryKey(nameof(DocEntry), nameof(LineNum))]
internal class GoodsIssueLineDB
{
  /// <summary>
  /// The PrimaryKey attribute and the Column Order values both place DocEntry before LineNum, so
  /// the key order is consistent.
  /// </summary>
  [Key]
  [Column("DocEntry", Order = 0)]
  public int DocEntry { get; set; }

  [Key]
  [Column("LineNum", Order = 1)]
  public int LineNum { get; set; }

  [Column("ItemCode")]
  [StringLength(50)]
  public string? ItemCode { get; set; }

  [Column("Quantity")]
  [Precision(19, 6)]
  public decimal? Quantity { get; set; }

  /// <summary>
  /// All three base columns are nullable and have no declared relation.
  /// </summary>
  [Column("U_beas_basetype")]
  [StringLength(20)]
  public string? BeasBaseType { get; set; }

  [Column("U_beas_basedocentry")]
  public int? BeasBaseDocEntry { get; set; }

  [Column("U_beas_baseline")]
  public int? BeasBaseLine { get; set; }
}
