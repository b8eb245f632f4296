/*
 * Maps OSBQ quantities per serial and bin for reading on-hand stock, each row identified by the
 * single integer AbsEntry.
 */
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.SerialNumber;

/// <summary>
/// <c>OSBQ</c> — Serial Batch Quantity BIN allocation. Per serial+bin,
/// quantity on hand.
/// </summary>
[Table("OSBQ")]
[PrimaryKey(nameof(AbsEntry))]
[NoPermissionResource("Covered by 'warehouses'")]
internal class SerialNumberBinDB
{
    /// <summary>
    /// AbsEntry is named both here by [Key] and by the class-level PrimaryKey attribute. Both point
    /// at the same single-column key, so the two must stay in step if the key ever changes.
    /// </summary>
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

    /// <summary>Stock quantity at this serial+bin.</summary>
    [Column("OnHandQty")]
    [Precision(19, 6)]
    public decimal? OnHandQty { get; set; }
}
