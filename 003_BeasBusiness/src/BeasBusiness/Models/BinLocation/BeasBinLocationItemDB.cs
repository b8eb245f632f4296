/*
 * Entity for BEAS_WHSBINITEM, giving the on-hand quantity and storage date for each combination of
 * item, batch, RFID, warehouse and bin.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BinLocation;

[Table("BEAS_WHSBINITEM")]
[PrimaryKey(nameof(ItemCode), nameof(BatchNum), nameof(Rfid), nameof(WhsCode), nameof(BinCode))]
[NoPermissionResource("Covered by 'warehouses'")]
[NotAuditable("Read-only BEAS bin stock; written by the BEAS backend, not this service")]
internal class BeasBinLocationItemDB {

    /// <summary>
    /// All five key parts are required non-null strings, so a row with no batch or RFID still needs
    /// a string value in those columns. Column Order 0 to 4 matches the PrimaryKey order.
    /// </summary>
    [Key]
    [Column("ItemCode", Order = 0)]
    [StringLength(50)]
    public required string ItemCode { get; set; }

    [Key]
    [Column("BatchNum", Order = 1)]
    [StringLength(40)]
    public required string BatchNum { get; set; }

    [Key]
    [Column("RFID", Order = 2)]
    [StringLength(40)]
    public required string Rfid { get; set; }

    [Key]
    [Column("WhsCode", Order = 3)]
    [StringLength(8)]
    public required string WhsCode { get; set; }

    [Key]
    [Column("BINCODE", Order = 4)]
    [StringLength(20)]
    public required string BinCode { get; set; }

    /// <summary>
    /// Precision(19, 6) allows 13 integer digits and 6 fractional digits, so 1234.567891 fits but a
    /// seventh decimal place does not.
    /// </summary>
    [Column("OnHand")]
    [Precision(19, 6)]
    public decimal OnHand { get; set; }

    [Column("STORAGEDATE")]
    public DateTime? StorageDate { get; set; }

}
