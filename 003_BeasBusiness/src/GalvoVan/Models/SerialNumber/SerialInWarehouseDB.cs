/*
 * Keyless read mapping of OSRI that pairs item, warehouse and serial identifiers with a status
 * value. Because EF Core never tracks keyless entity types, rows can be queried but never
 * inserted, updated or deleted through the context.
 */
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.SerialNumber;

/// <summary>
/// <c>OSRI</c> — serial numbers per warehouse with status.
/// </summary>
[Table("OSRI")]
[Keyless]
[NoPermissionResource("Covered by 'warehouses'")]
internal class SerialInWarehouseDB
{
    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    [Column("WhsCode")]
    [StringLength(8)]
    public string? WhsCode { get; set; }

    [Column("IntrSerial")]
    [StringLength(40)]
    public string? IntrSerial { get; set; }

    [Column("SysSerial")]
    public int? SysSerial { get; set; }

    [Column("SysNumber")]
    public int? SysNumber { get; set; }

    [Column("Status")]
    public int? Status { get; set; }
}
