using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BinLocation;

[NoPermissionResource("Covered by 'warehouses'")]
[Table("OBIN")]
[PrimaryKey(nameof(AbsEntry))]
internal class BinLocationDB
{
 [Key] [Column("AbsEntry")] public int AbsEntry { get; set; }
 /// <summary>
 /// BinCode allows 228 characters here but only 20 in BeasBinLocationDB, so longer codes from
 /// this table do not fit there.
 /// </summary>
 [Column("BinCode")] [StringLength(228)] public string? BinCode { get; set; }
 [Column("WhsCode")] [StringLength(8)] public string? WhsCode { get; set; }
 [Column("Descr")] [StringLength(50)] public string? Description { get; set; }
 [Column("Disabled")] [StringLength(1)] public string? Disabled { get; set; }
}
