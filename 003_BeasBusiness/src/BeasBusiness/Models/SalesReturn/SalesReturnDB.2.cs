/*
 * Maps table ORDN to an internal entity keyed by DocEntry, with a nullable DocNum; its permission
 * resource is flagged ReadOnly.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.SalesReturn;
[Table("ORDN")]
[PermissionResource("sales-returns", Category = "Documents", Module = "Sales", ReadOnly = true)]
internal class SalesReturnDB
{
    // columns
    [Key]
    [Column("DocEntry")]
    public int DocEntry { get; set; }
    [Column("DocNum")]
    public int? DocNum { get; set; }
}
