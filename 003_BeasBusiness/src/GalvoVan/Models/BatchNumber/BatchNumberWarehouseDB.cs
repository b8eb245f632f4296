/*
 * Maps OBTQ for reads only, one row per AbsEntry, giving an item's batch quantity in a warehouse
 * through ItemCode, SysNumber, MdAbsEntry and WhsCode.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BatchNumber;

// Read-only, never write. OBTQ is B1's serial/batch quantity per warehouse.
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

    [Column("SysNumber")]
    public int SysNumber { get; set; }

    [Column("MdAbsEntry")]
    public int? MdAbsEntry { get; set; }

    [Column("WhsCode")]
    [StringLength(8)]
    public string? WhsCode { get; set; }

    /// <summary>
    /// Stored with precision 19,6, so quantities keep up to six decimal places.
    /// </summary>
    [Column("Quantity")]
    [Precision(19, 6)]
    public decimal? Quantity { get; set; }
}
