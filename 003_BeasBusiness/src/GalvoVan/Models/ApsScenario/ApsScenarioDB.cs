/*
 * Entity mapping one row of BEAS_XGANTT_PLANING, a single APS scenario. It holds the scenario's
 * key and description, its resource group, planner and project scope, and three one-character hide
 * flags. It also carries filter strings, start and delivery windows in days, and calculation
 * status and timing. The attributes register it as permission resource "aps" under Planning and
 * Material Management, and mark it not auditable because the web client only reads it. Each
 * StringLength mirrors the column size.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ApsScenario;

[Table("BEAS_XGANTT_PLANING")]
[PrimaryKey(nameof(Id))]
[PermissionResource("aps", Category = "Planning", Module = "Material Management")]
[NotAuditable("Read-only in the web client; APS scenarios are maintained and calculated by the desktop")]
internal class ApsScenarioDB
{
    /// <summary>
    /// The key is a string of at most 20 characters and is required on construction.
    /// </summary>
    [Key]
    [Column("PLANING_ID")]
    [StringLength(20)]
    public required string Id { get; set; }

    [Column("DESCRIPTION_ID")]
    [StringLength(255)]
    public string? Description { get; set; }

    /// <summary>
    /// Stored as a nullable int, while ApsScenarioDto exposes a bool.
    /// </summary>
    [Column("STD_ID")]
    public int? IsDefault { get; set; }

    [Column("GRUPPE")]
    [StringLength(30)]
    public string? ResourceGroup { get; set; }

    [Column("SACHB_ID")]
    [StringLength(25)]
    public string? Planner { get; set; }

    [Column("PrjCode")]
    [StringLength(20)]
    public string? Project { get; set; }

    /// <summary>
    /// HidePrinted, HideStarted and HideLocked are single-character columns, and the DTO carries
    /// them as bools.
    /// </summary>
    [Column("DRUCKKZ")]
    [StringLength(1)]
    public string? HidePrinted { get; set; }

    [Column("BEGINNKZ")]
    [StringLength(1)]
    public string? HideStarted { get; set; }

    [Column("SPERRUNGKZ")]
    [StringLength(1)]
    public string? HideLocked { get; set; }

    /// <summary>
    /// The filter columns are free strings of up to 255 characters each; no list format is enforced
    /// here.
    /// </summary>
    [Column("FilterItemGrps")]
    [StringLength(255)]
    public string? FilterItemGroups { get; set; }

    [Column("FilterItemMatGrps")]
    [StringLength(255)]
    public string? FilterMaterialGroups { get; set; }

    [Column("FilterItemUser")]
    [StringLength(255)]
    public string? FilterItemPlanners { get; set; }

    [Column("FilterItemProperties")]
    [StringLength(255)]
    public string? FilterItemProperties { get; set; }

    [Column("FilterString")]
    [StringLength(255)]
    public string? FilterString { get; set; }

    [Column("FilterPriority")]
    [StringLength(255)]
    public string? FilterPriorities { get; set; }

    [Column("FilterFtTyp")]
    [StringLength(255)]
    public string? FilterWorkOrderTypes { get; set; }

    [Column("FilterBranch")]
    [StringLength(255)]
    public string? FilterBranches { get; set; }

    /// <summary>
    /// A one-character column, kept as a string in the DTO as well.
    /// </summary>
    [Column("APSKZ")]
    [StringLength(1)]
    public string? PlannedFilter { get; set; }

    /// <summary>
    /// Nullable, so "no window" stays distinct from zero days.
    /// </summary>
    [Column("STARTZEITFENSTER")]
    public int? StartWindowDays { get; set; }

    [Column("LIEFERZEITFENSTER")]
    public int? DeliveryWindowDays { get; set; }

    [Column("CALC_EXEC")]
    [StringLength(1)]
    public string? CalculationMode { get; set; }

    /// <summary>
    /// Status text is limited to 50 characters.
    /// </summary>
    [Column("STATUSINFO")]
    [StringLength(50)]
    public string? CalculationStatus { get; set; }

    [Column("CALC_START")]
    public DateTime? CalculationStart { get; set; }

    [Column("CALC_END")]
    public DateTime? CalculationEnd { get; set; }

    [Column("CALC_LASTSTATUS")]
    public DateTime? LastStatusUpdate { get; set; }

    [Column("CALC_DURATION")]
    public int? CalculationDuration { get; set; }

    [Column("CALC_COUNT")]
    public int? CalculatedOrders { get; set; }

    /// <summary>
    /// ERF and AND columns hold the creation and last-change stamps and users, up to 25 characters
    /// per user.
    /// </summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }
}
