/*
 * Minimal read-only mapping of the OPDN header table with DocEntry and DocNum, exposed as the
 * "goods-receipt-pos" permission resource.
 */
using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.GoodsReceiptPO;

[PermissionResource("goods-receipt-pos", ReadOnly = true, Module = "Logistics", Category = "Documents")]
[Table("OPDN")]
internal class GoodsReceiptPODB
{
  [Key]
  [Column("DocEntry")]
  public int DocEntry { get; set; }

  [Column("DocNum")]
  public int? DocNum { get; set; }
}
