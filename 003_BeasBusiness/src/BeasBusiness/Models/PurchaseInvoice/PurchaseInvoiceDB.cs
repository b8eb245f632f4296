/*
 * Maps invoice headers from OPCH as a read-only resource. It holds partner, date, document type
 * and cancel fields, plus U_beas columns for personnel, station and version. No PrimaryKey
 * attribute is set, so the single [Key] on DocEntry defines the key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.PurchaseInvoice;

[PermissionResource("purchase-invoices", Category = "Documents", Module = "Purchases", ReadOnly = true)]
[Table("OPCH")]
internal class PurchaseInvoiceDB
{
  [Key]
  [Column("DocEntry")]
  public int DocEntry { get; set; }

  [Column("DocNum")]
  public int? DocNum { get; set; }

  [StringLength(15)]
  [Column("CardCode")]
  public string? CardCode { get; set; }

  [StringLength(200)]
  [Column("CardName")]
  public string? CardName { get; set; }

  [Column("DocDate")]
  public DateTime? DocDate { get; set; }

  /// <summary>
  /// Canceled keeps the raw one-character CANCELED value, and this type converts nothing to bool.
  /// </summary>
  [StringLength(1)]
  [Column("CANCELED")]
  public string? Canceled { get; set; }

  [StringLength(1)]
  [Column("DocType")]
  public string? DocType { get; set; }

  [StringLength(11)]
  [Column("Ref2")]
  public string? Reference2 { get; set; }

  [StringLength(254)]
  [Column("Comments")]
  public string? Comments { get; set; }

  [StringLength(20)]
  [Column("U_beas_pers_id")]
  public string? PersonnelId { get; set; }

  [StringLength(40)]
  [Column("U_beas_station")]
  public string? Station { get; set; }

  [StringLength(20)]
  [Column("U_beas_version")]
  public string? BeasVersion { get; set; }
}
