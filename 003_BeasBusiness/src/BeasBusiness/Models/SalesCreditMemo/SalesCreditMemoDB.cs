/*
 * Maps table ORIN to an internal entity with just DocEntry as key and a nullable DocNum, so a null
 * DocNum reads without error. Its permission resource is flagged ReadOnly.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.SalesCreditMemo;
[Table("ORIN")]
[PermissionResource("sales-credit-memos", Category = "Documents", Module = "Sales", ReadOnly = true)]
internal class SalesCreditMemoDB
{
    // columns
    [Key]
    [Column("DocEntry")]
    public int DocEntry { get; set; }
    [Column("DocNum")]
    public int? DocNum { get; set; }
}
