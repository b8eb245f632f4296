/*
 * Maps table OBTQ, the quantity of an item's batch per warehouse, onto an EF Core entity keyed by
 * AbsEntry.
 */
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.BatchNumber;

[Table("OBTQ")]
[PrimaryKey(nameof(AbsEntry))]
[NoPermissionResource("Covered by 'warehouses'")]
internal class BatchNumberWarehouseDB
{
    [Key]
    [Column("AbsEntry")]
    public int AbsEntry { get; set; }

    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    /// <summary>
    /// SysNumber is a non-nullable int here, while BatchNumberDB.SysNumber is nullable, so a NULL
    /// in this column cannot be read into this entity.
    /// </summary>
    [Column("SysNumber")]
    public int SysNumber { get; set; }

    [Column("MdAbsEntry")]
    public int? MdAbsEntry { get; set; }

    [Column("WhsCode")]
    [StringLength(8)]
    public string? WhsCode { get; set; }

    [Column("Quantity")]
    [Precision(19, 6)]
    public decimal? Quantity { get; set; }
}
