/*
 * Maps BEAS_WHSBINITEM, the stock on hand per item, batch, RFID, warehouse and bin, as a
 * read-only, unaudited entity covered by the warehouses resource.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BinLocation;

[NotAuditable("Read-only BEAS bin stock; written by the BEAS backend, not this service")]
[NoPermissionResource("Covered by 'warehouses'")]
[Table("BEAS_WHSBINITEM")]
[PrimaryKey(nameof(ItemCode), nameof(BatchNum), nameof(Rfid), nameof(WhsCode), nameof(BinCode))]
internal class BeasBinLocationItemDB
{
 /// <summary>
 /// All five key columns are required non-nullable strings, so every row carries a batch and RFID
 /// value as well as item, warehouse and bin.
 /// </summary>
 [Key, Column("ItemCode", Order = 0)]
 [StringLength(50)]
 public required string ItemCode { get; set; }

 [Key, Column("BatchNum", Order = 1)]
 [StringLength(40)]
 public required string BatchNum { get; set; }

 [Key, Column("RFID", Order = 2)]
 [StringLength(40)]
 public required string Rfid { get; set; }

 [Key, Column("WhsCode", Order = 3)]
 [StringLength(8)]
 public required string WhsCode { get; set; }

 [Key, Column("BINCODE", Order = 4)]
 [StringLength(20)]
 public required string BinCode { get; set; }

 /// <summary>
 /// Precision(19, 6) stores 13 integer digits and 6 decimals, up to 9999999999999.999999. OnHand is
 /// non-nullable, unlike OnHandQty in BinLocationItemDB.
 /// </summary>
 [Column("OnHand")]
 [Precision(19, 6)]
 public decimal OnHand { get; set; }

 [Column("STORAGEDATE")]
 public DateTime? StorageDate { get; set; }
}
