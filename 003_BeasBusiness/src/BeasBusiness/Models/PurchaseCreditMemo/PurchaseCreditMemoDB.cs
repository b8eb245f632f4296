/*
 * Maps only two columns of the ORPC table: DocEntry, which is the key through its single [Key]
 * attribute, and the nullable DocNum.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.PurchaseCreditMemo;

[PermissionResource("purchase-credit-memos", Category = "Documents", Module = "Purchases", ReadOnly = true)]
[Table("ORPC")]
internal class PurchaseCreditMemoDB
{
  [Key]
  [Column("DocEntry")]
  public int DocEntry { get; set; }

  [Column("DocNum")]
  public int? DocNum { get; set; }
}
