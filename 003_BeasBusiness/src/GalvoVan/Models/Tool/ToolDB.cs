/*
 * Maps each row of the tool table to a record keyed by its tool code, which the attributes mark as
 * audited and exposed read-only under the "tools" permission. Every column except the key is
 * nullable, so code reading a tool must handle missing flags, costs and counts.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Tool
{
  /// <summary>
  /// Maps to SAP BEAS_WKZ (Tool / Werkzeug).
  /// </summary>
  [Table("BEAS_WKZ")]
  [PrimaryKey(nameof(Code))]
  [Auditable("Tool", Category = "MasterData")]
  [PermissionResource("tools", Category = "Master Data", Module = "SAP Lookups", ReadOnly = true)]
  internal class ToolDB
  {
    [Key]
    [Column("WKZ_ID"), StringLength(20)]
    public required string Code { get; set; }

    [Column("BEZ"), StringLength(100)]
    public string? Description { get; set; }

    [Column("WKZTYP_ID"), StringLength(20)]
    public string? ToolTypeId { get; set; }

    [Column("ItemCode"), StringLength(50)]
    public string? ItemCode { get; set; }

    [Column("ZNR"), StringLength(50)]
    public string? DrawingNumber { get; set; }

    [Column("CardCode"), StringLength(20)]
    public string? CardCode { get; set; }

    /// <summary>
    /// Nullable: SAP often leaves this empty.
    /// </summary>
    [Column("AKTIV")]
    public int? Active { get; set; }

    /// <summary>
    /// Costs here are plain nullable decimals with no declared precision, unlike the Precision(19,
    /// 6) used in other models.
    /// </summary>
    [Column("KST")]
    public decimal? AcquisitionCost { get; set; }

    [Column("KOSTENJE")]
    public int? CostPer { get; set; }

    [Column("BETRIEBSDAUER")]
    public decimal? OperatingDuration { get; set; }

    [Column("BETRIEBSZEIT")]
    public decimal? OperatingTime { get; set; }

    [Column("INSTKST")]
    public decimal? MaintenanceCost { get; set; }

    [Column("INSTKSTJE")]
    public int? MaintenanceCostPer { get; set; }

    [Column("ZEITKSTZEITJE")]
    public int? TimeCostTimePer { get; set; }

    [Column("ZEITKSTGK")]
    public decimal? TimeCostGk { get; set; }

    [Column("ZEITKSTVK")]
    public decimal? TimeCostVk { get; set; }

    /// <summary>
    /// KTimeTypeId and WTimeTypeId hold codes of the same 20-character width as TimeTypeDB.Code but
    /// are not declared as foreign keys, so no navigation exists and any lookup of the time type
    /// must join on the code explicitly.
    /// </summary>
    [Column("KTIMETYPE_ID"), StringLength(20)]
    public string? KTimeTypeId { get; set; }

    [Column("WTIMETYPE_ID"), StringLength(20)]
    public string? WTimeTypeId { get; set; }

    [Column("NUTZEN")]
    public decimal? Yield { get; set; }

    [Column("APSVIEW")]
    public int? ApsView { get; set; }

    [Column("KAPAPLANUNG")]
    public int? CapacityPlanning { get; set; }

    [Column("BESTIMMT_ZEIT")]
    public int? DeterminedTime { get; set; }
  }
}
