using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Warehouse;

/// <summary>
/// Read-only BEAS area master (BEAS_WHSAREA). Areas per warehouse.
/// Composite key (WhsCode, AreaCode).
/// </summary>
[NotAuditable("Read-only BEAS area master; written by the BEAS backend, not this service")]
[NoPermissionResource("Covered by 'warehouses'")]
[Table("BEAS_WHSAREA")]
[PrimaryKey("WhsCode", "AreaCode")]
internal class BeasWarehouseAreaDB
{
  /// <summary>
  /// Warehouse code (FK to BEAS_WHS.WhsCode).
  /// </summary>
  [Key]
  [Column("WhsCode", Order = 0)]
  [StringLength(8)]
  public required string WhsCode { get; set; }

  /// <summary>
  /// Area code, unique within the warehouse.
  /// </summary>
  [Key]
  [Column("AREACODE", Order = 1)]
  [StringLength(20)]
  public required string AreaCode { get; set; }

  /// <summary>
  /// Remove-locked flag.
  /// </summary>
  [Column("REMOVELOCKED")]
  [StringLength(1)]
  public string? RemoveLocked { get; set; }

  /// <summary>
  /// Storage-locked flag.
  /// </summary>
  [Column("STORAGELOCKED")]
  [StringLength(1)]
  public string? StorageLocked { get; set; }
}
