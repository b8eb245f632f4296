/*
 * Maps the ORPC table to an Entity Framework entity that exposes only its DocEntry key and a
 * nullable DocNum, tagged as the read-only "purchase-credit-memos" permission resource.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.PurchaseCreditMemo
{
    [Table("ORPC")]
    [BeasBusiness.Models.Permission.PermissionResource("purchase-credit-memos", Category = "Documents", Module = "Purchases", ReadOnly = true)]
    internal class PurchaseCreditMemoDB
    {
        [Key]
        [Column("DocEntry")]
        public int DocEntry { get; set; }

        [Column("DocNum")]
        public int? DocNum { get; set; }
    }
}
