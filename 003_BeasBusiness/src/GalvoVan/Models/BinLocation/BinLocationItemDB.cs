/*
 * Maps OIBQ rows, each keyed by a single integer AbsEntry and holding an item code, a warehouse
 * code, an integer BinAbs and an on-hand quantity. Its permissions fall under warehouses.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BinLocation;

[NoPermissionResource("Covered by 'warehouses'")]
[Table("OIBQ")]
[PrimaryKey(nameof(AbsEntry))]
internal class BinLocationItemDB
{
 [Key] [Column("AbsEntry")] public int AbsEntry { get; set; }
 [Column("ItemCode")] [StringLength(50)] public string? ItemCode { get; set; }
 [Column("WhsCode")] [StringLength(8)] public string? WhsCode { get; set; }
 [Column("BinAbs")] public int? BinAbs { get; set; }
 /// <summary>
 /// OnHandQty uses the same precision (19, 6) as BeasBinLocationItemDB.OnHand but may be null.
 /// </summary>
 [Column("OnHandQty")]
 [Precision(19, 6)]
 public decimal? OnHandQty { get; set; }
}
