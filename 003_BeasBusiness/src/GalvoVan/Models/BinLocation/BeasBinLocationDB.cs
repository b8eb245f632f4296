/*
 * Maps BEAS_WHSBIN, one row per warehouse and bin code, as a read-only, unaudited entity whose
 * permissions fall under the warehouses resource.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BinLocation;

[NotAuditable("Read-only BEAS bin master; written by the BEAS backend, not this service")]
[NoPermissionResource("Covered by 'warehouses'")]
[Table("BEAS_WHSBIN")]
[PrimaryKey(nameof(WhsCode), nameof(BinCode))]
internal class BeasBinLocationDB
{
 /// <summary>
 /// Both PrimaryKey and Column Order put WhsCode before BinCode. A bin code is therefore only
 /// unique within its warehouse.
 /// </summary>
 [Key, Column("WhsCode", Order = 0)]
 [StringLength(8)]
 public required string WhsCode { get; set; }

 [Key, Column("BINCODE", Order = 1)]
 [StringLength(20)]
 public required string BinCode { get; set; }

 [Column("AREACODE")] [StringLength(20)] public string? AreaCode { get; set; }
 [Column("INFO")] [StringLength(255)] public string? Info { get; set; }
 /// <summary>
 /// DeleteFlag, RemoveLocked and StorageLocked are single-character strings rather than booleans.
 /// </summary>
 [Column("DELETEFLAG")] [StringLength(1)] public string? DeleteFlag { get; set; }
 [Column("REMOVELOCKED")] [StringLength(1)] public string? RemoveLocked { get; set; }
 [Column("STORAGELOCKED")] [StringLength(1)] public string? StorageLocked { get; set; }
}
