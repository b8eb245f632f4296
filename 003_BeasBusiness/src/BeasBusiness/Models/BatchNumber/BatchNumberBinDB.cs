/*
 * Maps table OBBQ, the on-hand quantity of an item per bin and warehouse, onto an EF Core entity
 * keyed by AbsEntry.
 */
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.BatchNumber;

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

    /// <summary>
    /// SnBMDAbs and BinAbs are non-nullable ints, so a NULL in either column cannot be read into
    /// this entity.
    /// </summary>
    [Column("SnBMDAbs")]
    public int SnBMDAbs { get; set; }

    [Column("BinAbs")]
    public int BinAbs { get; set; }

    [Column("WhsCode")]
    [StringLength(8)]
    public string? WhsCode { get; set; }

    [Column("OnHandQty")]
    [Precision(19, 6)]
    public decimal? OnHandQty { get; set; }
}
