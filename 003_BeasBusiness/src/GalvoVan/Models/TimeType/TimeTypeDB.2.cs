using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.TimeType
{
  /// <summary>
  /// Maps to SAP BEAS_TIMETYPE (Time Type / Zeitart).
  ///
  /// Field mapping:
  /// - TIMETYPE_ID        = Code (Zeitart Code)
  /// - DESCRIPTION        = Description
  /// - TIMETYPEGROUP_ID   = GroupId (FK to Time Type Group)
  /// - ADDITIONAL_COST_GK_PERCENT = AdditionalCostGkPercent (Gemeinkosten %)
  /// - ADDITIONAL_COST_VK_PERCENT = AdditionalCostVkPercent (Vertriebskosten %)
  /// </summary>
  [Table("BEAS_TIMETYPE")]
  [PrimaryKey(nameof(Code))]
  [Auditable("TimeType", Category = "MasterData")]
  [PermissionResource("time-types", Category = "Master Data", Module = "SAP Lookups", ReadOnly = true)]
  internal class TimeTypeDB
  {
    /// <summary>
    /// Time type code is the sole key; all other columns may be empty.
    /// </summary>
    [Key]
    [Column("TIMETYPE_ID"), StringLength(20)]
    public required string Code { get; set; }

    [Column("DESCRIPTION"), StringLength(255)]
    public string? Description { get; set; }

    [Column("TIMETYPEGROUP_ID"), StringLength(20)]
    public string? GroupId { get; set; }

    /// <summary>
    /// Surcharges are stored as percentages, so 12.5 means 12.5 percent, not 0.125.
    /// </summary>
    [Column("ADDITIONAL_COST_GK_PERCENT")]
    public decimal? AdditionalCostGkPercent { get; set; }

    [Column("ADDITIONAL_COST_VK_PERCENT")]
    public decimal? AdditionalCostVkPercent { get; set; }
  }
}
