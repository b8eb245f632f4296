/*
 * Maps OSRQ quantity rows per serial and warehouse, each keyed by the single integer AbsEntry, for
 * reading stock figures.
 */
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.SerialNumber;

/// <summary>
/// <c>OSRQ</c> — Serial Per Warehouse Quantity. Per (serial, warehouse),
/// quantity on hand.
/// </summary>
[Table("OSRQ")]
[PrimaryKey(nameof(AbsEntry))]
[NoPermissionResource("Covered by 'warehouses'")]
internal class SerialNumberWarehouseDB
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
    /// Precision 19,6 keeps six decimal places, which leaves thirteen digits before the point.
    /// </summary>
    [Column("Quantity")]
    [Precision(19, 6)]
    public decimal? Quantity { get; set; }
}
