/*
 * Maps OIGN goods-receipt headers keyed by DocEntry, read-only under "goods-receipts". Lines is
 * filled with GoodsReceiptLineDB rows whose DocEntry points back here through their Header foreign
 * key.
 */
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.GoodsReceipt;

[PermissionResource("goods-receipts", ReadOnly = true, Module = "Logistics", Category = "Documents")]
[Table("OIGN")]
[PrimaryKey(nameof(DocEntry))]
internal class GoodsReceiptDB
{
  [Key]
  [Column("DocEntry")]
  public int DocEntry { get; set; }

  [Column("DocNum")]
  public int? DocNum { get; set; }

  [Column("DocDate")]
  public DateTime? DocDate { get; set; }

  /// <summary>
  /// One-character codes stored as strings; no values are enforced here.
  /// </summary>
  [Column("DocStatus")]
  [StringLength(1)]
  public string? DocStatus { get; set; }

  [Column("Canceled")]
  [StringLength(1)]
  public string? Canceled { get; set; }

  // --- navigation ---
  public ICollection<GoodsReceiptLineDB> Lines { get; set; } = [];
}
