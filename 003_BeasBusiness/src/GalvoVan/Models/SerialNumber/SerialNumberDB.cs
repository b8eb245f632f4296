/*
 * Maps the OSRN serial master for reads. Each row is keyed by AbsEntry and carries the item,
 * several identifying strings, three optional dates and free-text notes, and its custom version
 * column appears as Version.
 */
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.SerialNumber;

/// <summary>
/// <c>OSRN</c> — serial number master (one row per SerialNumber instance, not
/// per quantity). The custom <c>U_beas_ver</c> column is mapped to
/// <see cref="Version"/>.
/// </summary>
[Table("OSRN")]
[PrimaryKey(nameof(AbsEntry))]
[NoPermissionResource("Covered by 'warehouses'")]
internal class SerialNumberDB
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

    [Column("Location")]
    public string? Location { get; set; }

    /// <summary>
    /// The date columns are nullable, so a serial without these dates reads as null rather than a
    /// default DateTime.
    /// </summary>
    [Column("MnfDate")]
    public DateTime? MnfDate { get; set; }

    [Column("ExpDate")]
    public DateTime? ExpDate { get; set; }

    [Column("InDate")]
    public DateTime? InDate { get; set; }

    [Column("Notes")]
    public string? Notes { get; set; }

    /// <summary>
    /// The 20-character limit applies only to this custom column. The other strings in this class
    /// carry no length limit in the model.
    /// </summary>
    [Column("U_beas_ver")]
    [StringLength(20)]
    public string? Version { get; set; }
}
