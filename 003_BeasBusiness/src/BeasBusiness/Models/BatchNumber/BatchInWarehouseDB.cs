/*
 * Maps rows of table OIBT, one item, warehouse and batch with its quantity, dates and
 * one-character status, onto an EF Core entity. Because it is marked [Keyless], EF Core can query
 * it but does not track or save its instances.
 */
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.BatchNumber;

[Table("OIBT")]
[Keyless]
[NoPermissionResource("Covered by 'warehouses'")]
internal class BatchInWarehouseDB
{
    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    [Column("WhsCode")]
    [StringLength(8)]
    public string? WhsCode { get; set; }

    [Column("BatchNum")]
    [StringLength(40)]
    public string? BatchNum { get; set; }

    /// <summary>
    /// Precision(19, 6) allows up to 13 digits before the decimal point and 6 after it.
    /// </summary>
    [Column("Quantity")]
    [Precision(19, 6)]
    public decimal? Quantity { get; set; }

    [Column("ExpDate")]
    public DateTime? ExpDate { get; set; }

    [Column("PrdDate")]
    public DateTime? PrdDate { get; set; }

    [Column("Status")]
    [StringLength(1)]
    public string? Status { get; set; }
}
