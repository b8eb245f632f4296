/*
 * Maps purchase order headers from OPOR, keyed on DocEntry. It exposes partner, vendor reference
 * and dates, plus one-character type, status, confirmation and cancel flags kept as raw strings.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.PurchaseOrder;

[PermissionResource("purchase-orders", Category = "Documents", Module = "Purchases", ReadOnly = true)]
[Table("OPOR")]
[PrimaryKey(nameof(DocEntry))]
internal class PurchaseOrderDB
{
  [Key]
  [Column("DocEntry")]
  public int DocEntry { get; set; }

  /// <summary>
  /// DocNum is a non-nullable int here, unlike the nullable DocNum on the invoice, credit memo and
  /// draft headers, so a row with a NULL DocNum would fail to load.
  /// </summary>
  [Column("DocNum")]
  public int DocNum { get; set; }

  [StringLength(15)]
  [Column("CardCode")]
  public string? CardCode { get; set; }

  [StringLength(200)]
  [Column("CardName")]
  public string? CardName { get; set; }

  [StringLength(100)]
  [Column("NumAtCard")]
  public string? NumAtCard { get; set; }

  [Column("DocDate")]
  public DateTime? DocDate { get; set; }

  [Column("DocDueDate")]
  public DateTime? DocDueDate { get; set; }

  [StringLength(1)]
  [Column("DocType")]
  public string? DocType { get; set; }

  [StringLength(1)]
  [Column("DocStatus")]
  public string? DocStatus { get; set; }

  [StringLength(1)]
  [Column("Confirmed")]
  public string? Confirmed { get; set; }

  [StringLength(1)]
  [Column("CANCELED")]
  public string? Canceled { get; set; }
}
