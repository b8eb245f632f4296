/*
 * Entity Framework mapping of the OIGE header table with only DocEntry as key and DocNum, marked
 * as a read-only "goods-issues" permission resource.
 */
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.GoodsIssue;

[PermissionResource("goods-issues", ReadOnly = true, Module = "Logistics", Category = "Documents")]
[Table("OIGE")]
internal class GoodsIssueDB
{
  [Key]
  [Column("DocEntry")]
  public int DocEntry { get; set; }

  [Column("DocNum")]
  public int? DocNum { get; set; }
}
