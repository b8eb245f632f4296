/*
 * Maps the transfer request header table and its line table as two read-only entities linked only
 * by the shared DocEntry value, with no navigation properties between them. The header carries the
 * "transfer-requests" permission, which the line entity declares as covering it, and lines also
 * carry work-order references in user-defined columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.TransferRequest
{
  /// <summary>
  /// OWTQ: Transfer Request document header.
  /// </summary>
  [Table("OWTQ")]
  [PrimaryKey(nameof(DocEntry))]
  [PermissionResource("transfer-requests", Category = "Documents", Module = "Inventory", ReadOnly = true)]
  internal class TransferRequestDB
  {
    [Key]
    [Column("DocEntry")]
    public int DocEntry { get; set; }

    [Column("DocNum")]
    public int DocNum { get; set; }

    [Column("DocDate")]
    public DateTime? DocDate { get; set; }

    [Column("DocDueDate")]
    public DateTime? DocDueDate { get; set; }

    [Column("DocStatus"), StringLength(1)]
    public string? DocStatus { get; set; }
  }

  /// <summary>
  /// WTQ1: Transfer Request line items.
  /// </summary>
  [Table("WTQ1")]
  [PrimaryKey(nameof(DocEntry), nameof(LineNum))]
  [NoPermissionResource("Covered by 'transfer-requests'")]
  internal class TransferRequestLineDB
  {
    [Key]
    [Column("DocEntry")]
    public int DocEntry { get; set; }

    /// <summary>
    /// A line is identified by DocEntry plus LineNum, so LineNum repeats across documents and is
    /// unique only within one DocEntry.
    /// </summary>
    [Key]
    [Column("LineNum")]
    public int LineNum { get; set; }

    [Column("ItemCode"), StringLength(50)]
    public string? ItemCode { get; set; }

    [Column("WhsCode"), StringLength(8)]
    public string? WarehouseCode { get; set; }

    [Column("FromWhsCod"), StringLength(8)]
    public string? FromWarehouseCode { get; set; }

    /// <summary>
    /// Quantity and OpenQuantity both keep six decimal places; OpenQuantity is its own column, so
    /// it is read as stored rather than derived from Quantity.
    /// </summary>
    [Column("Quantity"), Precision(19, 6)]
    public decimal? Quantity { get; set; }

    [Column("OpenQty"), Precision(19, 6)]
    public decimal? OpenQuantity { get; set; }

    [Column("LineStatus"), StringLength(1)]
    public string? LineStatus { get; set; }

    // WO reference
    [Column("U_beas_basetype"), StringLength(20)]
    public string? BeasBaseType { get; set; }

    [Column("U_beas_basedocentry")]
    public int? BeasBaseDocEntry { get; set; }

    [Column("U_beas_baseline")]
    public int? BeasBaseLine { get; set; }

    /// <summary>
    /// These work-order ids are nullable ints, so a line need not reference any work order.
    /// </summary>
    [Column("U_belnrid")]
    public int? WoId { get; set; }

    [Column("U_belposid")]
    public int? WoPosId { get; set; }

    [Column("U_posid")]
    public int? WoOperationId { get; set; }
  }
}
