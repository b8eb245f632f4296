/*
 * Entity for the OIBQ table: one on-hand quantity per row, keyed by AbsEntry, with an item code, a
 * warehouse code and the integer BinAbs.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BinLocation;

[Table("OIBQ")]
[PrimaryKey(nameof(AbsEntry))]
[NoPermissionResource("Covered by 'warehouses'")]
internal class BinLocationItemDB {

    [Key]
    [Column("AbsEntry")]
    public int AbsEntry { get; set; }

    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    [Column("WhsCode")]
    [StringLength(8)]
    public string? WhsCode { get; set; }

    /// <summary>
    /// BinAbs is a plain nullable int, and no navigation property is declared on this class.
    /// </summary>
    [Column("BinAbs")]
    public int? BinAbs { get; set; }

    [Column("OnHandQty")]
    [Precision(19, 6)]
    public decimal? OnHandQty { get; set; }

}
