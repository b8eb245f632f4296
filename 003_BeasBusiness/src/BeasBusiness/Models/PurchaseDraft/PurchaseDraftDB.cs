/*
 * Maps headers of the ODRF table so that a purchase request can be traced to the draft it became.
 * The type has no permission resource of its own and defers to purchase-requests, and its key is
 * DocEntry alone.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.PurchaseDraft;

[NoPermissionResource("Read only to show the draft a purchase request became", CoveredBy = "purchase-requests")]
[Table("ODRF")]
[PrimaryKey(nameof(DocEntry))]
internal class PurchaseDraftDB
{
  [Key]
  [Column("DocEntry")]
  public int DocEntry { get; set; }

  [Column("DocNum")]
  public int? DocNum { get; set; }

  [StringLength(20)]
  [Column("ObjType")]
  public string? ObjType { get; set; }

  [StringLength(1)]
  [Column("DocStatus")]
  public string? DocStatus { get; set; }

  [StringLength(15)]
  [Column("CardCode")]
  public string? CardCode { get; set; }

  [Column("DocDate")]
  public DateTime? DocDate { get; set; }
}
