/*
 * Maps OBBQ for reads only, keyed by AbsEntry; each row carries an item code, a warehouse code,
 * the SnBMDAbs and BinAbs values and an on-hand quantity.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BatchNumber;

// Read-only. Never written by this layer, B1's stock engine owns OBBQ.
[Table("OBBQ")]
[PrimaryKey(nameof(AbsEntry))]
[NoPermissionResource("Covered by 'warehouses'")]
internal class BatchNumberBinDB
{
    [Key]
    [Column("AbsEntry")]
    public int AbsEntry { get; set; }

    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    [Column("SnBMDAbs")]
    public int SnBMDAbs { get; set; }

    [Column("BinAbs")]
    public int BinAbs { get; set; }

    [Column("WhsCode")]
    [StringLength(8)]
    public string? WhsCode { get; set; }

    /// <summary>
    /// Precision 19,6 allows up to 13 digits before the decimal point and 6 after it.
    /// </summary>
    [Column("OnHandQty")]
    [Precision(19, 6)]
    public decimal? OnHandQty { get; set; }
}
