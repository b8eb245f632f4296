/*
 * EF Core entity for a maintenance plan, keyed by maintenance number plus a string PlanId and
 * audited under Service. Besides activity, remarks and sort order it holds the plan's validity
 * window and, for each of work orders, service calls, activities and interruptions, a create mode
 * and lead days with extra text or item fields. Fifteen free text fields, three script columns
 * without a length limit and the usual creation and change stamps complete the row. Flags and
 * modes are plain nullable ints with no enum mapping.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Maintenance.MaintenancePlan;

[NoPermissionResource("Covered by 'internal-maintenance' and 'external-maintenance'")]
[Auditable(nameof(MaintenancePlan), Category = "Service")]
[Table("BEAS_MAINTENANCE_PLAN")]
[PrimaryKey(nameof(MaintenanceNumber), nameof(PlanId))]
internal class MaintenancePlanDB
{
    [Column("MaintenanceNr")]
    public required int MaintenanceNumber { get; set; }

    /// <summary>
    /// Part of the composite key, so it is required and may not exceed 20 characters;
    /// MaintenanceHistoryDB.PlanId has the same length.
    /// </summary>
    [Column("PlanId")]
    [StringLength(20)]
    public required string PlanId { get; set; }

    /// <summary>
    /// Nullable int rather than bool, so null, 0 and other values are distinct states to handle.
    /// </summary>
    [Column("AKTIV")]
    public int? Active { get; set; }

    [Column("Remarks")]
    [StringLength(255)]
    public string? Remarks { get; set; }

    [Column("SortId")]
    public int? SortId { get; set; }

    // Columns the maintenance plan, order-document and automatic-task services read and write.
    [Column("LongDescription")]
    public string? LongDescription { get; set; }

    /// <summary>
    /// Both ends of the plan window are nullable, so a plan can be open-ended on either side.
    /// </summary>
    [Column("StartDate")]
    public DateTime? StartDate { get; set; }

    [Column("EndDate")]
    public DateTime? EndDate { get; set; }

    [Column("StartDisposition")]
    public int? StartDisposition { get; set; }

    [Column("BomItemCode")]
    [StringLength(50)]
    public string? BomItemCode { get; set; }

    [Column("RoutingId")]
    [StringLength(50)]
    public string? RoutingId { get; set; }

    /// <summary>
    /// Work orders, service calls, activities and interruptions each follow the same pattern: a
    /// nullable create mode, nullable lead days, then type-specific text or item fields.
    /// </summary>
    [Column("WorkOrderCreateMode")]
    public int? WorkOrderCreateMode { get; set; }

    [Column("WorkOrderLeadDays")]
    public int? WorkOrderLeadDays { get; set; }

    [Column("WorkOrderItemCode")]
    [StringLength(50)]
    public string? WorkOrderItemCode { get; set; }

    [Column("WorkOrderType")]
    [StringLength(30)]
    public string? WorkOrderType { get; set; }

    [Column("ServiceCallCreateMode")]
    public int? ServiceCallCreateMode { get; set; }

    [Column("ServiceCallLeadDays")]
    public int? ServiceCallLeadDays { get; set; }

    [Column("ServiceCallSubject")]
    [StringLength(254)]
    public string? ServiceCallSubject { get; set; }

    [Column("ActivityCreateMode")]
    public int? ActivityCreateMode { get; set; }

    [Column("ActivityLeadDays")]
    public int? ActivityLeadDays { get; set; }

    [Column("ActivityDetails")]
    [StringLength(254)]
    public string? ActivityDetails { get; set; }

    [Column("InterruptionCreateMode")]
    public int? InterruptionCreateMode { get; set; }

    [Column("InterruptionLeadDays")]
    public int? InterruptionLeadDays { get; set; }

    [Column("InterruptionSubject")]
    [StringLength(254)]
    public string? InterruptionSubject { get; set; }

    [Column("InterruptionReasonId")]
    [StringLength(20)]
    public string? InterruptionReasonId { get; set; }

    /// <summary>
    /// Interruption bounds are stored as text of at most 8 characters, not as time values, so any
    /// time arithmetic on them needs parsing first.
    /// </summary>
    [Column("InterruptionFrom")]
    [StringLength(8)]
    public string? InterruptionFrom { get; set; }

    [Column("InterruptionTo")]
    [StringLength(8)]
    public string? InterruptionTo { get; set; }

    [Column("UseInInterruption")]
    public int? UseInInterruption { get; set; }

    /// <summary>
    /// EveryPieces and EveryHours carry no [Precision] attribute, unlike
    /// MaterialRequirementsLineDB.Balance, so their scale comes from the existing schema or the
    /// provider default.
    /// </summary>
    [Column("EveryPieces")]
    public decimal? EveryPieces { get; set; }

    [Column("EveryHours")]
    public decimal? EveryHours { get; set; }

    [Column("MaxDays")]
    public int? MaxDays { get; set; }

    [Column("BitmapName")]
    [StringLength(254)]
    public string? BitmapName { get; set; }

    [Column("ColorId")]
    public int? ColorId { get; set; }

    /// <summary>
    /// UDF1 to UDF15 are identical free text columns, each capped at 254 characters.
    /// </summary>
    [Column("UDF1")]
    [StringLength(254)]
    public string? UDF1 { get; set; }

    [Column("UDF2")]
    [StringLength(254)]
    public string? UDF2 { get; set; }

    [Column("UDF3")]
    [StringLength(254)]
    public string? UDF3 { get; set; }

    [Column("UDF4")]
    [StringLength(254)]
    public string? UDF4 { get; set; }

    [Column("UDF5")]
    [StringLength(254)]
    public string? UDF5 { get; set; }

    [Column("UDF6")]
    [StringLength(254)]
    public string? UDF6 { get; set; }

    [Column("UDF7")]
    [StringLength(254)]
    public string? UDF7 { get; set; }

    [Column("UDF8")]
    [StringLength(254)]
    public string? UDF8 { get; set; }

    [Column("UDF9")]
    [StringLength(254)]
    public string? UDF9 { get; set; }

    [Column("UDF10")]
    [StringLength(254)]
    public string? UDF10 { get; set; }

    [Column("UDF11")]
    [StringLength(254)]
    public string? UDF11 { get; set; }

    [Column("UDF12")]
    [StringLength(254)]
    public string? UDF12 { get; set; }

    [Column("UDF13")]
    [StringLength(254)]
    public string? UDF13 { get; set; }

    [Column("UDF14")]
    [StringLength(254)]
    public string? UDF14 { get; set; }

    [Column("UDF15")]
    [StringLength(254)]
    public string? UDF15 { get; set; }

    /// <summary>
    /// The three script columns have no StringLength, so their size is not bounded by this model.
    /// </summary>
    [Column("WorkOrderScript")]
    public string? WorkOrderScript { get; set; }

    [Column("ServiceCallScript")]
    public string? ServiceCallScript { get; set; }

    [Column("ActivityScript")]
    public string? ActivityScript { get; set; }

    /// <summary>
    /// ERF columns record creation and AND columns the last change, each as timestamp plus a user
    /// name of up to 25 characters.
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
