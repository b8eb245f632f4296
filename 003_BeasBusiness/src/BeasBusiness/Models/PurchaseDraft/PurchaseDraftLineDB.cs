/*
 * Maps DRF1 draft lines to find the request each one came from through the U_beas base entry and
 * two-character base type columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.PurchaseDraft;

[NoPermissionResource("Read only to show the draft a purchase request became", CoveredBy = "purchase-requests")]
[Table("DRF1")]
[PrimaryKey(nameof(DocEntry), nameof(LineNum))]
internal class PurchaseDraftLineDB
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

  [Column("U_beas_basedocentry")]
  public int? BaseRequestEntry { get; set; }

  [StringLength(2)]
  [Column("U_beas_basetype")]
  public string? BaseRequestType { get; set; }
}
