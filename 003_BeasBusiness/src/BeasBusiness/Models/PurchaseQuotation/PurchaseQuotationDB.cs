/*
 * Maps quotation headers from OPQT, keyed on DocEntry, with only the partner code and the
 * one-character status and confirmation flags. It is read through the MRP results view, which is
 * why it has no permission resource of its own.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.PurchaseQuotation;

[NoPermissionResource("Read only by the MRP results view, which 'mrp-scenarios' covers")]
[Table("OPQT")]
[PrimaryKey(nameof(DocEntry))]
internal class PurchaseQuotationDB
{
  [Key]
  [Column("DocEntry")]
  public int DocEntry { get; set; }

  [Column("DocNum")]
  public int DocNum { get; set; }

  [StringLength(15)]
  [Column("CardCode")]
  public string? CardCode { get; set; }

  [StringLength(1)]
  [Column("DocStatus")]
  public string? DocStatus { get; set; }

  [StringLength(1)]
  [Column("Confirmed")]
  public string? Confirmed { get; set; }
}
