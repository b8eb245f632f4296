/*
 * Maps table OBTN, one row per item batch, onto an EF Core entity whose single-column key is
 * AbsEntry. Each row holds its DistNumber, MnfSerial and LotNumber text, its manufacture, expiry
 * and in dates, a location, notes, a one-character status and a version column.
 */
using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.BatchNumber;

[Table("OBTN")]
[NoPermissionResource("Covered by 'warehouses'")]
internal class BatchNumberDB
{
    [Key]
    [Column("AbsEntry")]
    public int AbsEntry { get; set; }

    [Column("ItemCode")]
    public string? ItemCode { get; set; }

    [Column("SysNumber")]
    public int? SysNumber { get; set; }

    [Column("DistNumber")]
    public string? DistNumber { get; set; }

    [Column("MnfSerial")]
    public string? MnfSerial { get; set; }

    [Column("LotNumber")]
    public string? LotNumber { get; set; }

    [Column("ExpDate")]
    public DateTime? ExpDate { get; set; }

    [Column("MnfDate")]
    public DateTime? MnfDate { get; set; }

    [Column("InDate")]
    public DateTime? InDate { get; set; }

    [Column("Location")]
    public string? Location { get; set; }

    [Column("Notes")]
    public string? Notes { get; set; }

    [Column("Status")]
    [StringLength(1)]
    public string? Status { get; set; }

    /// <summary>
    /// The column U_beas_ver is exposed under the property name Version and limited to 20
    /// characters.
    /// </summary>
    [Column("U_beas_ver")]
    [StringLength(20)]
    public string? Version { get; set; }
}
