using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Warehouse;

/// <summary>
/// Read-only BEAS warehouse/location extension (BEAS_WHS). 1:1 with the SAP warehouse master
/// (OWHS) via WhsCode. SAP columns are UPPERCASE.
/// </summary>
[NotAuditable("Read-only BEAS warehouse extension; written by BEAS backend, not this service")]
[NoPermissionResource("Covered by 'warehouses'")]
[Table("BEAS_WHS")]
[PrimaryKey("WhsCode")]
internal class BeasWarehouseDB
{
  /// <summary>
  /// Warehouse code (FK to OWHS.WhsCode).
  /// </summary>
  [Key]
  [Column("WhsCode")]
  [StringLength(8)]
  public required string WhsCode { get; set; }

  /// <summary>
  /// Bin type.
  /// </summary>
  [Column("BINTYP")]
  [StringLength(1)]
  public string? BinType { get; set; }

  /// <summary>
  /// Length in meters.
  /// </summary>
  [Column("LENGTH_IN_M")]
  [Precision(19, 6)]
  public decimal? LengthInMeters { get; set; }

  /// <summary>
  /// Width in meters.
  /// </summary>
  [Column("WIDTH_IN_M")]
  [Precision(19, 6)]
  public decimal? WidthInMeters { get; set; }

  /// <summary>
  /// Color.
  /// </summary>
  [Column("Color")]
  public int? Color { get; set; }

  /// <summary>
  /// ERFTSTAMP. Record created timestamp.
  /// </summary>
  [Column("ERFTSTAMP")]
  public DateTime? CreatedAt { get; set; }

  /// <summary>
  /// ERFUSER. Record created by.
  /// </summary>
  [Column("ERFUSER")]
  [StringLength(10)]
  public string? CreatedBy { get; set; }

  /// <summary>
  /// ANDTSTAMP. Record updated at.
  /// </summary>
  [Column("ANDTSTAMP")]
  public DateTime? ModifiedAt { get; set; }

  /// <summary>
  /// ANDUSER. Record updated by.
  /// </summary>
  [Column("ANDUSER")]
  [StringLength(10)]
  public string? ModifiedBy { get; set; }
}
